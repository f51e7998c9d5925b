/*
 * Drives the in-game HUD for a level: score, star progress bar, move or time counter, objective
 * panels, booster buttons, themed board art and the bonus and extra-credit pop-ups. The game's
 * event manager calls UpdateUI and the score tracker calls ScoreUpdateHandler; Update then counts
 * the shown score up toward the real score each frame, and the score bar and star reveals follow
 * that displayed value. InitScoreBar must run before score updates, because it sets
 * _previousStarsEarned, which UpdateScoreBar uses to decide which stars can still animate. Booster
 * guide state lives in _spotlitBooster and _boosterButtonsLocked, which callers read through
 * IsValidForGuides and AreBoostersBlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClientSDK;

using Rand = Utils.Random;


public class GameUIController : UIScript
{
    /// <summary>
    /// Three tiers of three messages each; FlashBonusMessage picks the tier from the cascade depth
    /// and a random entry inside it. BonusMessagesNoPuns has the same shape, so either table can be
    /// swapped in with the same index.
    /// </summary>
    private static readonly string[][] BonusMessages = new string[][] {
		new string[] {
			"EGGS-CITING!",
			"EGGS-CELLENT!",
			"EGG-STATIC!",
		},

		new string[] {
			"EGGS-HILARATING!",
			"EGGS-TRAORDINARY!",
			"EGGS-EMPLARY!",
		},

		new string[] {
			"EGGS-TRAVAGANT!",
			"EGGS-TREME!",
			"EGGS-PERT!",
		},
	};

    private static readonly string[][] BonusMessagesNoPuns = new string[][] {
		new string[] {
			"EXCITING!",
			"EXCELLENT!",
			"ECSTATIC!",
		},

		new string[] {
			"EXHILARATING!",
			"EXTRAORDINARY!",
			"EXEMPLARY!",
		},

		new string[] {
			"EXTRAVAGANT!",
			"EXTREME!",
			"EXPERT!",
		},
    };
    public const string TILE_PREFAB_PATH = "Prefabs/Tiles/";
    public const string GRID_PREFAB_PATH = "Prefabs/Grid/";

    /// <summary>
    /// Besides timing the objectives alerts, ScoreUpdateHandler uses this value as a rate factor,
    /// so changing it also changes how fast the displayed score catches up.
    /// </summary>
    public const float MODAL_ALERT_DURATION = 2.5f;
    #region inspector_variables

    // ---- Public prefabs ----
    public GameObject LevelObjectivesPrefab;
    public GameObject GameResultDialogPrefab;
    public GameObject ObjectiveGuideDialogPrefab; // Will show how to acheive first objective
    public GameObject ObjectivesGuideDialogPrefab; // Will show how to achive second objective
    public GameObject OutOfMovesDialogPrefab;
    public GameObject OutOfLivesDialogPrefab;
    public GameObject BuyMovesDialogPrefab;
    public GameObject GuideItemPrefab;
    public GameObject ExtraCreditBannerPrefab;
    public GameObject EggstraCreditBannerPrefab;
    public GameObject BonusMessagePrefab;
    public GameObject BonusMessageFlairPrefab;
    public GameObject ExtraCreditFlairPrefab;

    // ---- Score area ----
    public GameController Game;
    public SpriteText Score;
    public SpriteText Target;
    public SpriteText TargetHeader;
    public GameObject ScoreboardCheckmark;
    public GameObject TargetScoreCheckmark;

    // ---- Counter area ----
    public MovesCounterController MovesCounter;
    public SpriteText CounterLabel;
    public SpriteText CounterValue;

    // ---- Progress area ----
    public PackedSprite[] TargetStars;
    public UIProgressBar ScoreBar;
    public PackedSprite[] TargetMarkers;
    public PackedSprite[] MarkerStars;
    public SpriteRoot[] TargetPlankStars;
    public float ScoreMultiplierScaleMin = 1;
    public float ScoreMultiplierScaleMax = 5;
    public float ScoreMultiplierScaleLevel = 0.5f;

    // ---- Dragon Info ----
    public SpriteText DragonName;
    public PackedSprite DragonRune;

    // ---- Themed game-scene sprites ----
    public SimpleSprite DefaultGameboard;
    public SimpleSprite DefaultPerch;
    public SimpleSprite DefaultProgress;

    public EZScreenPlacement TopHUD;
    public EZScreenPlacement MenuButton;

    public BoosterButtonController HammerBoosterButton;
    public BoosterButtonController WandBoosterButton;

    /// <summary>
    /// The booster currently highlighted by a guide; NONE means no guide restricts which booster
    /// may be used.
    /// </summary>
    private BoosterType _spotlitBooster = BoosterType.NONE;
    /// <summary>
    /// When true, IsValidForGuides rejects every booster. This flag only records state; the buttons
    /// themselves are not changed here.
    /// </summary>
    private bool _boosterButtonsLocked = false;

    public ObjectiveProgressPanelController[] ObjectiveProgressPanels;
    public UIStateToggleBtn CounterBackground;

    #endregion
    public float X
    {
        get;
        set;
    }

    public float Y
    {
        get;
        set;
    }

    public float Width
    {
        get;
        set;
    }

    public float Height
    {
        get;
        set;
    }

    private bool _usePuns = true;

    public void Awake()
    {
        Game.GameEventManager.AddGameEventHandler(UpdateUI);

        // The pun setting is stored as an int that defaults to 1, so puns are on unless a value
        // other than 1 has been saved.
        _usePuns = ClientSDK.Utils.LocalStorage.Instance.LoadInt(SettingsDialog.PUN_SETTING_KEY, 1) == 1;

        _spotlitBooster = BoosterType.NONE;
        // Applied once here because orientation events only fire on a change, and the HUD needs a
        // correct layout from the start.
        OnOrientationChanged(OrientationMonitor.Current);
    }

    private void OnOrientationChanged(ScreenOrientation orientation)
    {
        if (TopHUD != null)
        {
            TopHUD.PositionOnScreenRecursively();
        }
        if (MenuButton != null)
        {
            MenuButton.PositionOnScreenRecursively();
        }
        if (HammerBoosterButton != null && WandBoosterButton != null)
        {
            // Only LandscapeLeft counts as landscape here; any other orientation, LandscapeRight
            // included, puts the buttons at y 0.
            bool isLandscape = (orientation == ScreenOrientation.LandscapeLeft);
            // Only the local y changes (-15 or 0); x and z are kept, so layout set elsewhere on
            // those axes is preserved.
            HammerBoosterButton.transform.localPosition = new Vector3(HammerBoosterButton.transform.localPosition.x,
                                                                      isLandscape ? -15 : 0,
                                                                      HammerBoosterButton.transform.localPosition.z);
            WandBoosterButton.transform.localPosition = new Vector3(WandBoosterButton.transform.localPosition.x,
                                                                     isLandscape ? -15 : 0,
                                                                     WandBoosterButton.transform.localPosition.z);

        }
    }

    #region event_functions
    public void OnEnable()
    {
        // ---- Initialize Event handlers ----
        AchievementTracker.OnAchievementEvent += new AchievementEventHandler(OnAchievement);

        // ---- Monitor viewport orientation changes ----
        OrientationMonitor.OrientationChanged += OnOrientationChanged;
    }

    // Clear Event Handlers
    public void OnDisable()
    {
        // Removal with a new delegate instance works because C# delegates compare equal when they
        // wrap the same method on the same target.
        AchievementTracker.OnAchievementEvent -= new AchievementEventHandler(OnAchievement);
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
    }
        #endregion


    /// <summary>
    /// Must run after the level config is loaded and before any score arrives, since it sets
    /// _previousStarsEarned and _targetStarIndex, which UpdateScoreBar and the target text rely on.
    /// </summary>
    private void InitScoreBar()
    {
        // Score bar ends with last star value
        int finalTarget = GameController.LevelConfig.Objectives.ScoreRanks[2];

        // Hide checkmarks
        ScoreboardCheckmark.SetActive(false);
        TargetScoreCheckmark.SetActive(false);

        // Scale and move markers to their respective positions
        for (int i = 0; i < 3; ++i)
        {
            // Position markers accurately on score progress bar
            int targetScore = GameController.LevelConfig.Objectives.ScoreRanks[i];
            // Each marker sits at its rank's fraction of the last rank. With ranks 1000, 2000,
            // 4000 and a bar width of 200, markers land at x 50, 100 and 200.
            float x = ScoreBar.width * Mathf.Clamp((float)targetScore / (float)finalTarget, 0, 1);

            TargetMarkers[i].transform.localPosition = new Vector3(x, 0, TargetMarkers[i].transform.localPosition.z);

            TargetMarkers[i].Hide(false);
            MarkerStars[i].Hide(true);
            TargetStars[i].Hide(false);
        }

        MilestoneResult milestoneResult = GameController.Milestone == null ? null :
            Account.Instance.PrivateData.CampaignHistory.GetMilestoneResult(GameController.Milestone);

        _previousStarsEarned = milestoneResult != null ? milestoneResult.StarsEarned : 0;
        // The target shown is the next star not yet earned, capped at the third: 0 earned shows
        // rank 0, and 2 or 3 earned both show rank 2.
        _targetStarIndex = Mathf.Min(_previousStarsEarned, 2);

        Target.Text = "[#000000]" + GameController.LevelConfig.Objectives.ScoreRanks[_targetStarIndex];

        // Show unearned stars
        for (int i = 0; i < 3; ++i)
        {
            if (i >= _previousStarsEarned)
            {
                MarkerStars[i].Hide(false);
            }
        }

        if (_previousStarsEarned > 0)
        {
            TargetHeader.Text = "NEW TARGET";
        }

        // Run with score 0 so the bar starts empty and stars that have not been reached are hidden
        // again. Stars earned in earlier plays stay hidden, because UpdateScoreBar's loop starts
        // at _previousStarsEarned.
        UpdateScoreBar(0);
    }

    /// <summary>
    /// Counts how many ranks, from the lowest, the score has reached. For example, with ranks
    /// 1000/2000/4000, 1 star earned before and score 2500, the count is 2: star 1 is revealed if
    /// it is still hidden, and star 2 is hidden.
    /// </summary>
    private void UpdateScoreBar(int score)
    {
        int numEarnedStars = 0;
        for (int i = 0; i < 3; ++i)
        {
            int starMark = GameController.LevelConfig.Objectives.ScoreRanks[i];

            if (score < starMark)
            {
                break;
            }

            // The checkmark turns on as soon as the first rank is reached, and nothing in this
            // method turns it off again.
            TargetScoreCheckmark.SetActive(true);
            ++numEarnedStars;
        }

        // Reveal current level stars
        for (int i = _previousStarsEarned; i < 3; ++i)
        {
            if (i < numEarnedStars)
            {
                // New star earned
                if (MarkerStars[i].IsHidden())
                {
                    RevealNewStar(i);
                }
            }
            else if (i == numEarnedStars)
            {
                MarkerStars[i].Hide(true);
            }
            else
            {
                MarkerStars[i].Hide(true);
            }
        }

        // The bar fills relative to the third rank and is clamped to 0..1, so scores above it show
        // a full bar.
        int scoreGoal = GameController.LevelConfig.Objectives.ScoreRanks[2];

        ScoreBar.Value = Mathf.Clamp((float)score / scoreGoal, 0, 1);
    }

    /// <summary>
    /// Plays the star sound for the given index, then animates the star and its marker at the same
    /// time: the star scales up from zero with a spring and spins -1440 degrees (four turns), and
    /// the marker rises 20 local units before OnMarkerBounced brings it back.
    /// </summary>
    private void RevealNewStar(int starIndex)
    {
        // Updated progress bar and earn new star
        if (starIndex == 0)
        {
            GlobalAudio.Play("Star_One");
        }
        else if (starIndex == 1)
        {
            GlobalAudio.Play("Star_Two");
        }
        else
        {
            GlobalAudio.Play("Star_Three");
        }

        PackedSprite star = MarkerStars[starIndex];
        // The scale is captured before it is zeroed, so the tween can grow the star back to its
        // authored size.
        Vector3 origScale = star.transform.localScale;

        // Scale star up from zero to original
        star.transform.localScale = Vector3.zero;
        star.Hide(false);

        star.gameObject.SetActive(true);

        StartCoroutine(iTween.ScaleTo(star.gameObject, iTween.Hash(new object[] {
            "scale", origScale,
            "islocal", true,
            "time", 0.55f,
            "delay", 0.1f,
            "easetype", iTween.EaseType.spring, })));

        StartCoroutine(iTween.RotateTo(star.gameObject, iTween.Hash(new object[] {
            "name", "TurnStar",
            "z", -1440,
            "time", 1.4f,
            "delay", 0.1f,
            "easetype", iTween.EaseType.easeOutExpo, })));

        // Jump Marker
        float origY = TargetMarkers[starIndex].gameObject.transform.localPosition.y;

        // Bounce back to original position
        Hashtable info = new Hashtable();
        info.Add("marker", TargetMarkers[starIndex].gameObject);
        info.Add("origY", origY);

        // When the upward move finishes, iTween calls OnMarkerBounced by name on this object and
        // passes it the info Hashtable.
        StartCoroutine(iTween.MoveTo(TargetMarkers[starIndex].gameObject, iTween.Hash(new object[] {
            "name","BounceStarMarker",
            "y", TargetMarkers[starIndex].gameObject.transform.localPosition.y + 20,
            "islocal",true,
            "speed",50,
            "onCompleteTarget", gameObject,
            "oncomplete", "OnMarkerBounced",
            "oncompleteparams",info,
            "easetype",iTween.EaseType.easeOutSine,})));
    }

    /// <summary>
    /// Second half of the marker bounce: it reads the marker and its original y from the Hashtable
    /// built in RevealNewStar and eases the marker back down at the same speed.
    /// </summary>
    private void OnMarkerBounced(Hashtable bounceParams)
    {
        StartCoroutine(iTween.MoveTo((GameObject)bounceParams["marker"], iTween.Hash(new object[] {
            "name","BounceStarMarker",
            "y", (float)bounceParams["origY"],
            "islocal",true,
            "speed",50,
            "easetype",iTween.EaseType.easeInSine,})));
    }

    public void Start()
    {
        Game.ScoreTracker.AddScoreUpdateHandler(ScoreUpdateHandler);

        // ---- Refresh score progress bar ----
        ScoreBar.Value = 0;

        // ---- Display dragon info ----
        DragonName.Text = Game.DragonData.Name;
        DragonRune.SetFrame(0, (int)Game.DragonMetadata.RuneFaction);

        // ---- Enable or disable boosters ----
        UpdateBoosterButtonStates();

        // ---- Default (updated properly each board) ----
        Score.Text = "0";
        // Placeholder target; InitScoreBar replaces it straight away with the next unearned rank.
        Target.Text = "[#000000]" + GameController.LevelConfig.Objectives.ScoreRanks[0];

        InitScoreBar();

        // ---- Display move counter or time counter ----
        if (GameController.LevelConfig.Constraints.Moves > 0 && DragonAcademyController.Mode != DragonAcademyController.ConfigMode.PLAYTHROUGH)
        {
            CounterLabel.Text = "MOVES";
            CounterValue.Text = GameController.LevelConfig.Constraints.Moves.ToString();
            CounterBackground.SetToggleState("MOVES");
        }

        // This check comes after the moves check, so a level with both moves and seconds shows
        // TIME.
        if (GameController.LevelConfig.Constraints.Seconds > 0 && DragonAcademyController.Mode != DragonAcademyController.ConfigMode.PLAYTHROUGH)
        {
            CounterLabel.Text = "TIME";
            CounterValue.Text = GameController.LevelConfig.Constraints.Seconds.ToString();
            CounterBackground.SetToggleState("TIME");
        }

        // Turning off toggle input fixes the background in the state chosen above, so it cannot be
        // switched by a tap.
        CounterBackground.EnableToggleState(false);

        if (QuestController.CurrentCampaign != null)
        {
            ApplyTheme();
        }

        OnOrientationChanged(OrientationMonitor.Current);
    }

    /// <summary>
    /// Assigns non-score objectives to progress panels in order, using at most two panels. i ends
    /// up as the number of panels activated, and that count decides the layout: with 0 panels the
    /// score target is shown, and with 1 panel that panel is centered.
    /// </summary>
    public void ConfigureObjectives(Objectives objectives)
    {
        int i = 0;
        var activePanels = new List<GameObject>();
        foreach (BaseObjective objective in objectives.PrimaryObjectives)
        {
            // Score objectives get no progress panel
            if (objective is ScoreObjective)
            {
                continue;
            }
            // Panels are taken by i, not by objective index, so skipped score objectives do not
            // leave gaps.
            var progressPanel = ObjectiveProgressPanels[i++];
            progressPanel.gameObject.SetActive(true);
            progressPanel.Objective = objective;
            activePanels.Add(progressPanel.gameObject);

            // Only configure progress panels for the first two objectives
            if (i == 2)
            {
                break;
            }
        }

        if (i == 1)
        {
            // If we only activated one progress panel, center it
            Vector3 pos = activePanels[0].transform.localPosition;
            // Only x is reset to 0; y and z keep their authored values.
            activePanels[0].transform.localPosition = new Vector3(0, pos.y, pos.z);
        }

        // The score target and header appear only when there are no objective panels, so they
        // never compete with a panel for space.
        Target.gameObject.SetActive(i == 0);
        TargetHeader.gameObject.SetActive(i == 0);
    }

    public void EnableBoosterButtonGlow(BoosterType booster, bool pulse = false)
    {
        // Only HAMMER and WAND have buttons; any other value, NONE included, is ignored.
        switch (booster)
        {
            case BoosterType.HAMMER:
                HammerBoosterButton.Glow = true;
                HammerBoosterButton.EnablePulseGlow(pulse);
                break;
            case BoosterType.WAND:
                WandBoosterButton.Glow = true;
                WandBoosterButton.EnablePulseGlow(pulse);
                break;
        }
    }

    public void EnableBoosterButtons(bool enable)
    {
        _boosterButtonsLocked = !enable;
    }

    public void DisableBoosterButtonGlow()
    {
        HammerBoosterButton.Glow = false;
        WandBoosterButton.Glow = false;
    }

    /// <summary>
    /// Booster counts are refreshed on every call. The unlock gating below applies only to the main
    /// campaign in quest mode: the hammer stays hidden before campaign level 13 and the wand before
    /// 14.
    /// </summary>
    public void UpdateBoosterButtonStates()
    {
        HammerBoosterButton.Count = Account.Instance.PrivateData.GetBoosterCount(BoosterType.HAMMER);
        WandBoosterButton.Count = Account.Instance.PrivateData.GetBoosterCount(BoosterType.WAND);

        if (!Game.IsQuestMode)
        {
            return;
        }

        if (QuestController.CurrentCampaign.Id == "main")
        {
            if (QuestUtils.GetLastActiveMilestone().CampaignLevelNumber < 13)
            {
                // This only hides the button; nothing in this method shows it again once the level
                // threshold is passed.
                HammerBoosterButton.gameObject.SetActive(false);
            }

            if (QuestUtils.GetLastActiveMilestone().CampaignLevelNumber < 14)
            {
                WandBoosterButton.gameObject.SetActive(false);
            }
        }
    }

    private void ApplyTheme()
    {
        string campaignId = QuestController.CurrentCampaign.Id;
        // The main campaign keeps the default art, and so does a campaign whose minimum asset set
        // is not available.
        if (campaignId == "main" || !CampaignAssets.Instance.HasMinimumRequired(campaignId))
        {
            return;
        }
        StartCoroutine(ApplyThemeCo(campaignId));
    }

    /// <summary>
    /// Loads the board, perch and progress-bar textures one after another, waiting for each before
    /// starting the next. A texture that comes back null leaves the matching default sprite
    /// unchanged.
    /// </summary>
    private IEnumerator ApplyThemeCo(string campaignId)
    {
        var board = CampaignAssets.Instance.GetBoard(campaignId);
        yield return StartCoroutine(board);
        if (board.Value != null)
        {
            AssignThemeTexture(DefaultGameboard, board.Value);
        }

        var perch = CampaignAssets.Instance.GetPerch(campaignId);
        yield return StartCoroutine(perch);
        if (perch.Value != null)
        {
            AssignThemeTexture(DefaultPerch, perch.Value);
        }

        var progress = CampaignAssets.Instance.GetProgressBar(campaignId);
        yield return StartCoroutine(progress);
        if (progress.Value != null)
        {
            AssignThemeTexture(DefaultProgress, progress.Value);
        }
    }

    /// <summary>
    /// Makes the sprite show the whole texture: for a 512x256 texture the pixel size is 512x256 and
    /// the lower-left pixel is (0, 255).
    /// </summary>
    private void AssignThemeTexture(SimpleSprite sprite, Texture2D texture)
    {
        sprite.SetTexture(texture);
        sprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
        sprite.SetLowerLeftPixel(new Vector2(0, texture.height - 1));
    }

    /// <summary>
    /// Clears all PlayerPrefs, resets the account and returns to the Login scene.
    /// </summary>
    private void Reset()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Account.Reset();

        SceneTransition.LoadLevel("Login", false, false);
    }

    private void PrintStats()
    {
        // DEBUG
        Dictionary<string, int> stats = Account.Instance.PrivateData.StatCounter.GameStats.StatCounts;
        foreach (var stat in stats)
        {
            Debug.Log(stat.Key + ": " + stat.Value);
        }
    }

    /// <summary>
    /// Number of stars earned on this milestone before this play; UpdateScoreBar never animates
    /// stars below this index.
    /// </summary>
    private int _previousStarsEarned;
    private int _targetStarIndex;
    /// <summary>
    /// Displayed score points per second; ScoreUpdateHandler sets it and Update uses it.
    /// </summary>
    private float _scoreRate;
    /// <summary>
    /// Highest real score seen by ScoreUpdateHandler; the rate is recalculated only when the score
    /// goes above it.
    /// </summary>
    private int _previousScore;
    /// <summary>
    /// Score shown on screen; it moves up toward Game.ScoreTracker.Score and never goes past it.
    /// </summary>
    private int _displayedScore;
    public void Update()
    {
        if (Game.Constraints != null && Game.Constraints.HasTimeConstraint)
        {
            string oldValue = CounterValue.Text;
            string newValue = Game.Constraints.CounterValue.ToString();
            // Negative counter values are not shown, and the text is only reassigned when it
            // actually changes.
            if (oldValue != newValue && Game.Constraints.CounterValue >= 0)
            {
                CounterValue.Text = newValue;
            }
        }

        // Smooth incrementing score
        int actualScore = Game.ScoreTracker.Score;
        if (actualScore > _displayedScore)
        {
            // Increment score
            float dt = Time.deltaTime;  // Frame time differential
            // The step is at least 1 point, so the count always moves forward even when dt * rate
            // rounds down to 0. For example, a rate of 250 at dt 0.016 gives 4 points this frame.
            int dScore = Mathf.Max(1, (int)(dt * _scoreRate));
            _displayedScore += dScore;
            // Capping at the real score keeps the final step from overshooting it.
            _displayedScore = Mathf.Min(_displayedScore, actualScore);

            Score.Text = _displayedScore.ToString();

            UpdateScoreBar(_displayedScore);
        }
    }

    /// <summary>
    /// Ignores its argument and reads the tracker directly. The rate is the pending gap times 2.5
    /// per second, so any gap closes in about 0.4 seconds: a 400-point gap gives 1000 points per
    /// second.
    /// </summary>
    public void ScoreUpdateHandler(int score)
    {
        int actualScore = Game.ScoreTracker.Score;
        if (actualScore > _previousScore)
        {
            _previousScore = actualScore;

            // Figure out score increment rate from the pending difference
            int diff = actualScore - _displayedScore;
            _scoreRate = diff * MODAL_ALERT_DURATION;
        }
    }

    public void UpdateUI(GameEvent e = null)
    {
        // Unlike Update, this does not check Constraints for null, so it expects constraints to
        // exist whenever a game event fires.
        if (Game.Constraints.HasMoveConstraint)
        {
            int movesRemaining = Game.Constraints.MovesRemaining;

            CounterValue.Text = Game.Constraints.CounterValue.ToString();

            // Play pulse animation on counter when on the counter value changes
            if (movesRemaining != MovesCounter.GetCurrentCount())
            {
                MovesCounter.SetCurrentCount(movesRemaining);

                // At exactly 5 moves the counter starts to wobble and stamps at full size, unless
                // a bonus round has already run.
                if (movesRemaining == 5 && !Game.HasExecutedBonusRound())
                {
                    ShowMovesWobblin();

                    MovesCounter.StampMovesCounter(1);
                }
                else if (movesRemaining < 5 && movesRemaining > 0)
                {
                    HideMovesWobblin();

                    MovesCounter.StampMovesCounter(0.45f);
                }
                else if (movesRemaining == 0)
                {
                    MovesCounter.StopTweens();
                }
            }
        }

        // Only panels switched on by ConfigureObjectives are updated.
        foreach (var progress in ObjectiveProgressPanels)
        {
            if (progress.gameObject.activeSelf)
            {
                progress.UpdateProgress();
            }
        }
    }

    public void ShowMovesWobblin(bool cantStopWontStop = false)
    {
        MovesCounter.ShowWobblin(cantStopWontStop);
    }

    public void HideMovesWobblin()
    {
        MovesCounter.HideWobblin();
    }

    public IAsyncRoutine<GameResultDialog.Response> ShowGameOverDialog(bool success, LevelConfig level, int score, int scoreRank, int xp, string dragonId)
    {
        // The dragon and its glow are hidden before the result dialog opens.
        Game.DragonContainer.SetActive(false);
        Game.DragonGlow.gameObject.SetActive(false);

        var dragon = Account.Instance.PrivateData.GetDragon(dragonId);
        GameResultInputData inputData = new GameResultInputData(success, level, score, scoreRank, xp, dragon, Game.Objectives);

        return ShowModalDialog<GameResultInputData, GameResultDialog.Response>(GameResultDialogPrefab, inputData, false, true, true, -1f);
    }

    /// <summary>
    /// This is not an iterator; it returns the routine from ShowModalAlert directly. Levels with
    /// more than one primary objective use the dual-objective prefab, and both cases pass the same
    /// data.
    /// </summary>
    public IEnumerator ShowLevelObjectivesDialog(Objectives objectives)
    {
        ObjectiveGuideDialogData levelObjData = null;

        if (objectives.PrimaryObjectives.Length > 1)
        {
            levelObjData = new ObjectiveGuideDialogData(objectives, 0.5f, true, false);
            return ShowModalAlert<ObjectiveGuideDialogData, int>(ObjectivesGuideDialogPrefab, MODAL_ALERT_DURATION, levelObjData, true);
        }
        else // For TOC Level, doesn't have dual-objectives
        {
            levelObjData = new ObjectiveGuideDialogData(objectives, 0.5f, true, false);
            return ShowModalAlert<ObjectiveGuideDialogData, int>(ObjectiveGuideDialogPrefab, MODAL_ALERT_DURATION, levelObjData, true);
        }
    }

    public IAsyncRoutine<OutOfMovesDialog.Response> ShowOutOfMovesDialog(LossCondition reason, ProductId bonus)
    {
        var data = new OutOfMovesDialogData(reason, Game.ScoreTracker.Score, .5f, bonus);
        return ShowModalDialog<OutOfMovesDialogData, OutOfMovesDialog.Response>(OutOfMovesDialogPrefab, data, false, true, true, -1f);
    }

    public void OnAchievement(AchievementEvent e)
    {
        // A notification is shown only for unlocks that have no story text.
        if (e.Unlocked && string.IsNullOrEmpty(e.Spec.Story))
        {
            DialogManager.Instance.ShowAchievementNotification(e.Spec);
        }
    }

    public IEnumerator ShowExtraCreditBanner(float pause = 1.0f)
    {

        //Wait till any current bonus messages are done show before showing extra credit
        while (IsShowingBonusMessage)
        {
            yield return null;
        }

        // The banner is placed at the frame's position with a z offset of -100; the flair goes 1
        // unit further along z.
        var pos = Game.Frame.transform.position + new Vector3(0, 0, -100);

        GameObject banner = (GameObject)Instantiate(_usePuns ? EggstraCreditBannerPrefab : ExtraCreditBannerPrefab, pos, Quaternion.identity);
        GlobalAudio.Play("Extra_Credit");

        yield return ScriptUtils.FadeIn(this, banner.GetComponent<PackedSprite>(), .25f);

        ScriptUtils.CreateObject(this, ExtraCreditFlairPrefab, pos + new Vector3(0, 0, -1));

        yield return new WaitForSeconds(pause);

        yield return ScriptUtils.FadeOut(this, banner.GetComponent<PackedSprite>(), .35f);

        Destroy(banner);
    }

    /// <summary>
    /// True while FlashBonusMessage is showing a message; ShowExtraCreditBanner waits on it.
    /// </summary>
    public bool IsShowingBonusMessage { get; private set; }

    public IEnumerator FlashBonusMessage(int depth)
    {
        // A depth below 2 shows nothing.
        if (depth < 2)
        {
            yield break;
        }

        // While the game is paused or asleep nothing is shown, and the flag stays false.
        if (!Game.IsPaused() && !Game.IsAsleep())
        {
            string[][] messages = _usePuns ? BonusMessages : BonusMessagesNoPuns;

            GlobalAudio.Play("UI_Pun_Text");

            // The tier is floor(log2(depth - 1)) wrapped over the tier count: depth 2 gives 0,
            // depth 3 and 4 give 1, depth 5 to 8 give 2, and depth 9 wraps back to 0.
            int bonusLevel = (int)Mathf.Log(depth - 1, 2);
            var msgList = messages[bonusLevel % messages.Length];
            string msg = msgList[Rand.Next(msgList.Length)];
            var pos = Game.Frame.transform.position + new Vector3(0, 0, -100);

            float showtime = 1.5f;
            IsShowingBonusMessage = true;
            FloatingText.DisplayText(msg, Color.white, pos, 0, 2.0f, 1.0f, showtime, BonusMessagePrefab);

            //Add in flair
            ScriptUtils.CreateObject(this, BonusMessageFlairPrefab, pos + new Vector3(0, 0, -1));

            // The flag stays set for the message's full display time, so a waiting extra-credit
            // banner starts only after this message is done.
            yield return new WaitForSeconds(showtime);

            IsShowingBonusMessage = false;
        }
    }

    public void FlashGameMessage(string msg, float pause = 1.25f)
    {
        // Shown 75 units below the frame's center. It does not set IsShowingBonusMessage, so it
        // does not hold back the extra-credit banner.
        var pos = Game.Frame.transform.position + new Vector3(0, -75, -100);
        FloatingText.DisplayText(msg, Color.white, pos, 0, 1.5f, 1.0f, pause, BonusMessagePrefab);
    }

    public void SetSpotlitBooster(BoosterType booster)
    {
        _spotlitBooster = booster;
    }

    public BoosterType GetSpotlitBooster()
    {
        return _spotlitBooster;
    }

    /// <summary>
    /// When boosters are locked, every booster is rejected. With no spotlight, any booster is
    /// accepted; otherwise only the spotlit one is.
    /// </summary>
    public bool IsValidForGuides(BoosterType boosterType)
    {
        if (_boosterButtonsLocked)
        {
            return false;
        }

        if (_spotlitBooster == BoosterType.NONE)
        {
            return true;
        }

        return (_spotlitBooster == boosterType);
    }

    /// <summary>
    /// Unlike SetSpotlitBooster, this also gives the chosen button a pulsing glow.
    /// </summary>
    public void SpotlightBoosterGuide(BoosterType spotlitBooster)
    {
        _spotlitBooster = spotlitBooster;
        EnableBoosterButtonGlow(spotlitBooster, true);
    }

    /// <summary>
    /// Removes every guide restriction: unlocks the boosters, turns off both glows and clears the
    /// spotlight.
    /// </summary>
    public void ClearBoosterGuides()
    {
        ReenableBoosterButtons();
        DisableBoosterButtonGlow();
        _spotlitBooster = BoosterType.NONE;
    }

    public void ReenableBoosterButtons()
    {
        _boosterButtonsLocked = false;
    }

    public bool AreBoostersBlocked()
    {
        return _boosterButtonsLocked;
    }
}
