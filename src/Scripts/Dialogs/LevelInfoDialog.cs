/*
 * Builds and runs the pre-level dialog. Configure fills in the level number, description, time
 * limit, earned stars, current dragon, booster panels and a leaderboard strip from a
 * LevelInfoInputData. The back, play, dragon and buy-booster paths each store a
 * LevelInfoOutputData in _result and then call Dispose. Booster panels report taps through
 * OnPanelClick. SelectedBoosters is read at exit time, so the panels that are selected or in
 * tutorial when the player leaves become the returned StartBoosters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelInfoDialog : BaseDialog<LevelInfoInputData, LevelInfoOutputData>
{
    private const float BASE = 0.6f;
    /// <summary>
    /// While the furthest active main-campaign level is at or below this number, both dragon
    /// buttons stay hidden.
    /// </summary>
    private const int DRAGON_SELECT_UNLOCK_LEVEL = 11;

    /// <summary>
    /// Campaign level numbers at which the three boosters are introduced. In the main campaign the
    /// booster options are hidden entirely below RAINBOW_BOOSTER_LEVEL.
    /// </summary>
    private const int RAINBOW_BOOSTER_LEVEL = 15;
    private const int STRIPE_BOOSTER_LEVEL = 16;
    private const int DRAGON_BOOSTER_LEVEL = 17;

    /// <summary>
    /// Which exit the player took; the caller reads it back from LevelInfoOutputData.Response.
    /// </summary>
    public enum Response
    {
        CANCEL,
        PLAY,
        DRAGON,
        BUY_BOOSTER
    }
    
    // Prefab views
    public GameObject DragonContainer;
    public GameObject Frame;
    public SpriteText LevelId;
    public SpriteText LevelTitle;
    public GameObject ClockIcon;
    public Vector3 FamiliarOffset = new Vector3(0f, 50f, 0f);
    /// <summary>
    /// Passed to CreateVirtual as the familiar's scale; the negative x mirrors the dragon
    /// horizontally.
    /// </summary>
    public Vector3 FamiliarScale = new Vector3(-1.4f, 1.4f, 1f);
    public PackedSprite[] AchievedStars;
    public GameObject OptionsHolder;
    public GameObject RainbowBooster;
    public GameObject StripeSwirlBooster;
    public GameObject DragonBooster;
    public GameObject PlayButton;
    /// <summary>
    /// Every booster panel the dialog manages. SetupBoosters wires their callbacks, and
    /// SelectedBoosters reads their state.
    /// </summary>
    public BoosterPanel[] Panels;
    public GameObject ProgressBarHolder;
    /// <summary>
    /// Indexed by the dragon's RuneFaction cast to int, so the array order must match that enum's
    /// values.
    /// </summary>
    public GameObject[] ProgressBarPrefabs;
    /// <summary>
    /// Bar built for the dragon now shown; SetDragon destroys it before building a new one.
    /// </summary>
    private GameObject _currentProgressBar;
    public SpriteText DragonName;
    public SpriteText DragonLevel;
    public GameObject DragonButton;
    public GameObject SwapDragonButton;

    public GameObject LeaderboardsPrefab;
    private GameObject _leaderboards;
    
    /// <summary>
    /// Familiar now shown in DragonContainer; SetDragon destroys it before creating a replacement.
    /// </summary>
    private VirtualAnimatedFamiliar _dragon;
    private LevelInfoInputData _data;
    
    public override void Configure(LevelInfoInputData data)
    {
        _data = data;
        // Starts as CANCEL, so a close that sets no other result reports a cancel.
        _result = new LevelInfoOutputData(Response.CANCEL);
        
        PlayButton.SetActive(true);
        SwapDragonButton.gameObject.SetActive(false);

        LevelConfig level = data.Level;

        LevelId.Text = "Level " + level.Milestone.CampaignLevelNumber;
        LevelTitle.Text = level.Description;

        // A positive Seconds marks a timed level. For 60, the title gains the line "(60 seconds)"
        // and the clock icon animates in.
        if (data.Level.Constraints.Seconds > 0)
        {
            LevelTitle.Text += "\n(" + data.Level.Constraints.Seconds + " seconds)";
            StartCoroutine(ShowClockIcon());
        }

        // Star i is hidden unless more than i stars were earned. With StarsEarned 2, stars 0 and 1
        // show and star 2 hides; a null history hides all three. AchievedStars needs at least
        // three entries.
        for (int i = 0; i < 3; ++i)
        { 
            PackedSprite star = AchievedStars[i];
            star.Hide(data.PlayerHistory == null || data.PlayerHistory.StarsEarned <= i);
        }

        SetDragon(Account.Instance.PrivateData.CurrentDragon);
        
        SetupBoosters();
        
        // Only the main campaign gates the dragon buttons; in other campaigns the swap button is
        // always shown.
        if (QuestUtils.GetLastActiveMilestone().CampaignLevelNumber <= DRAGON_SELECT_UNLOCK_LEVEL && QuestController.CurrentCampaign.Id == "main")
        {
            SwapDragonButton.SetActive(false);
            DragonButton.SetActive(false);
        }
        else
        {
            ShowDragonButton();
        }

        ScaleUpPlayButton();

        // The strip is parented under Frame, so it moves with the frame offset applied at the end
        // of Configure.
        _leaderboards = (GameObject)Instantiate(LeaderboardsPrefab);
        if (_leaderboards != null)
        {
            LevelLeaderboards ll = _leaderboards.GetComponent<LevelLeaderboards>();
            ll.Init(data.Level.Milestone);
            _leaderboards.transform.parent = Frame.transform;
            _leaderboards.transform.localPosition = new Vector3(0, -900, -50);
        }
        // Applies the current orientation once and then follows later changes; OnDisable removes
        // the handler.
        OnOrientationChanged(OrientationMonitor.Current);
        OrientationMonitor.OrientationChanged += OnOrientationChanged;

        const float OFFSET_Y = 220;
        Frame.transform.localPosition = new Vector3(0, OFFSET_Y, 0);
    }

    /// <summary>
    /// Waits 0.4 s, then pops the clock icon in, shrinking it from 3x to 1.2x scale with a spring
    /// ease.
    /// </summary>
    private IEnumerator ShowClockIcon()
    {
        yield return new WaitForSeconds(0.4f);

        ClockIcon.transform.localScale = new Vector3(3f, 3f, 1f);
        ClockIcon.SetActive(true);
        StartCoroutine(iTween.ScaleTo(ClockIcon, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "islocal", true, "time", 1f, "easetype", iTween.EaseType.spring)));
    }

    public void OnEnable()
    {
        OrientationMonitor.OrientationChanged += OnOrientationChanged;
    }

    public void OnDisable()
    {
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
    }   
 
    /// <summary>
    /// Links each panel to OnPanelClick and pre-selects any panel whose type is in StartBoosters by
    /// refreshing its count and simulating a click. In the main campaign, the options are hidden
    /// before level 15. On levels 15 to 17 with an enabled board guide, the booster introduced
    /// there is tutorialized if its milestone isn't started, and later unstarted boosters are
    /// locked.
    /// </summary>
    private void SetupBoosters()
    {
        foreach (BoosterPanel panel in Panels)
        {
            panel.Callback = OnPanelClick;

            // If there were boosters passed in, load them up in the UI
            if (_data.StartBoosters != null)
            {
                foreach (BoosterType booster in _data.StartBoosters)
                {
                    // Matched once per entry, so a type listed twice in StartBoosters triggers two
                    // clicks on its panel.
                    if (booster == panel.BoosterType)
                    {
                        panel.SetBoosterCount(Account.Instance.PrivateData.GetBoosterCount(booster));
                        panel.OnClick();
                    }
                }
            }
        }

        if (QuestController.CurrentCampaign.Id == "main")
        {
            // The guide is looked up by level id; the tutorial and lock steps run only when it
            // exists and is enabled.
            BoardGuideConfig guide = ClientSDK.Renrevel.DataCache.Find<BoardGuideConfig>(_data.Level.Id);
            int lastActive = QuestUtils.GetLastActiveMilestone().CampaignLevelNumber;

            if (lastActive < RAINBOW_BOOSTER_LEVEL)
            {
                OptionsHolder.SetActive(false);
            }
            else if (guide != null && guide.Enabled)
            {
                int level = _data.Level.Milestone.CampaignLevelNumber;

                Milestone rainbowMilestone = QuestUtils.GetMilestoneByCampaignLevelNumber(RAINBOW_BOOSTER_LEVEL);
                Milestone stripeMilestone = QuestUtils.GetMilestoneByCampaignLevelNumber(STRIPE_BOOSTER_LEVEL);
                Milestone dragonMilestone = QuestUtils.GetMilestoneByCampaignLevelNumber(DRAGON_BOOSTER_LEVEL);

                // On level 15 with none of the three milestones started, the rainbow panel runs
                // its tutorial and the stripe and dragon panels are locked. On 16, only stripe
                // tutorializes and dragon locks; on 17, only dragon tutorializes.
                if (level == RAINBOW_BOOSTER_LEVEL)
                {
                    if (!QuestUtils.HasStartedMilestone(rainbowMilestone))
                    {
                        BoosterPanel panel = RainbowBooster.GetComponent<BoosterPanel>();
                        StartCoroutine(panel.TutorializePanel());
                    }
                    if (!QuestUtils.HasStartedMilestone(stripeMilestone))
                    {
                        BoosterPanel panel = StripeSwirlBooster.GetComponent<BoosterPanel>();
                        panel.LockPanel();
                    }
                    if (!QuestUtils.HasStartedMilestone(dragonMilestone))
                    {
                        BoosterPanel panel = DragonBooster.GetComponent<BoosterPanel>();
                        panel.LockPanel();
                    }
                }
                else if (level == STRIPE_BOOSTER_LEVEL)
                {
                    if (!QuestUtils.HasStartedMilestone(stripeMilestone))
                    {
                        BoosterPanel panel = StripeSwirlBooster.GetComponent<BoosterPanel>();
                        StartCoroutine(panel.TutorializePanel());
                    }
                    if (!QuestUtils.HasStartedMilestone(dragonMilestone))
                    {
                        BoosterPanel panel = DragonBooster.GetComponent<BoosterPanel>();
                        panel.LockPanel();
                    }
                }
                else if (level == DRAGON_BOOSTER_LEVEL)
                {
                    if (!QuestUtils.HasStartedMilestone(dragonMilestone))
                    {
                        BoosterPanel panel = DragonBooster.GetComponent<BoosterPanel>();
                        StartCoroutine(panel.TutorializePanel());
                    }
                }
            }
        }

    }

    private void OnOrientationChanged(ScreenOrientation orientation)
    { 
    }
    
    /// <summary>
    /// Back always reports CANCEL and carries no booster selection.
    /// </summary>
    public override void BackButtonPressed()
    {
        _result = new LevelInfoOutputData(Response.CANCEL);
        Dispose();
    }

    /// <summary>
    /// Shows the swap button and bobs it 10 units down and back in an endless ping-pong loop.
    /// </summary>
    private void ShowDragonButton()
    {
        SwapDragonButton.gameObject.SetActive(true);
        StartCoroutine(iTween.MoveBy(SwapDragonButton, iTween.Hash("name", "BounceMarker", "y", -10, "speed", 8, "loopType", "pingPong", "delay", 0, "easetype", iTween.EaseType.easeInOutSine)));
    }

    private void ScaleUpPlayButton()
    {
        PlayButton.SetActive(true);
    }

    private void OnPlayScaledUp()
    {
        PlayButton.GetComponent<PulseAnimator>().Start();
    }

    /// <summary>
    /// Replaces the shown dragon by destroying the previous familiar and progress bar, then
    /// building new ones for the dragon's id and age. The swap button's y is set twice: first to 40
    /// for an adult or -77 otherwise, then to 0 for JUVENILE or 10 for ADULT. Other ages keep -77.
    /// </summary>
    private void SetDragon(DragonData dragon)
    {
        if (_dragon != null)
        {
            Destroy(_dragon.gameObject);
        }

        Vector3 v = SwapDragonButton.transform.localPosition;
        SwapDragonButton.transform.localPosition = (dragon.Age == DragonAge.ADULT) ? new Vector3(v.x, 40, v.z) : new Vector3(v.x, -77, v.z);
        
        _dragon = AnimatedFamiliarManager.Instance.CreateVirtual(DragonConfig.GetDragonFamiliarPrefabPath(dragon.DragonId, dragon.Age), DragonContainer.transform, FamiliarScale);

        // Moves the container and everything under it, including the new familiar, to the Dialogs
        // layer.
        SceneUtils.SetLayerRecursively(DragonContainer.transform, "Dialogs");

        // Set progress bar
        if (_currentProgressBar != null)
        {
            Destroy(_currentProgressBar);
        }
        DragonMetadata metadata = DragonAcademyController.DragonConfig.GetDragonMetadata(dragon.DragonId);
        _currentProgressBar = (GameObject)Instantiate(ProgressBarPrefabs[(int)metadata.RuneFaction]);
        _currentProgressBar.transform.parent = ProgressBarHolder.transform;
        _currentProgressBar.transform.localPosition = new Vector3(0, 0, -10);
        // LevelProgress is written straight to the bar's Value.
        _currentProgressBar.GetComponent<UIProgressBar>().Value = dragon.LevelProgress;

        DragonName.Text = dragon.Name;
        DragonName.gameObject.SetActive(false);
        DragonLevel.Text = dragon.Level.ToString();

        Vector3 v2 = SwapDragonButton.transform.localPosition;
        if(dragon.Age == DragonAge.JUVENILE)
        {
            SwapDragonButton.transform.localPosition = new Vector3(v2.x, 0, v2.z);
        }
        else if(dragon.Age == DragonAge.ADULT)
        {
            SwapDragonButton.transform.localPosition = new Vector3(v2.x, 10, v2.z);
        }        
    }

    /// <summary>
    /// The tapped panel comes from the target's Data field. A tap on an INACTIVE panel closes the
    /// dialog with BUY_BOOSTER; in any other state the panel handles the click itself.
    /// </summary>
    private void OnPanelClick(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            BoosterPanel panel = (BoosterPanel)ptr.targetObj.Data;

            if(panel.State == BoosterPanel.PanelState.INACTIVE)
            {
                PurchaseBooster(panel);
            }
            else
            {
                panel.OnClick();
            }
        }
    }

    private void PurchaseBooster(BoosterPanel panel)
    {
        // The current selections travel in the result alongside BuyBooster, the type that was
        // tapped.
        _result = new LevelInfoOutputData(Response.BUY_BOOSTER, SelectedBoosters);
        _result.BuyBooster = panel.BoosterType;
        Dispose();
    }

    public void OnDragonClick()
    {
        _result = new LevelInfoOutputData(Response.DRAGON, SelectedBoosters);
        Dispose();
    }
    
    public void OnHelp()
    {
    }
    
    public void OnContinue()
    {       
        // Increments StartCount on the milestone's result and saves locally before reporting PLAY.
        // GetMilestoneResult must return a non-null result here.
        Milestone milestone = _data.Level.Milestone;
        CampaignHistory hist = Account.Instance.PrivateData.CampaignHistory;
        MilestoneResult result = hist.GetMilestoneResult(milestone);
        result.StartCount++;

        Account.SaveLocal(false);

        _result = new LevelInfoOutputData(Response.PLAY, SelectedBoosters);

        Dispose();
    }

    /// <summary>
    /// Built fresh on each read from panels in SELECTED or TUTORIAL state, so a tutorialized
    /// booster counts as chosen. Returns an empty array when none qualify.
    /// </summary>
    private BoosterType[] SelectedBoosters
    {
        get
        {
            List<BoosterType> types = new List<BoosterType>();
            foreach (BoosterPanel panel in Panels)
            {
                if (panel.State == BoosterPanel.PanelState.SELECTED || panel.State == BoosterPanel.PanelState.TUTORIAL)
                {
                    types.Add(panel.BoosterType);
                }
            }            
            return types.ToArray();
        }
    }

    /// <summary>
    /// The closing animation goes through OnClick and leaves _result as it was last set.
    /// </summary>
    public override void AnimateOut()
    {
        OnClick();
    }
}

/// <summary>
/// Carries the level to show, the player's result for it (null hides every star) and optional
/// boosters to pre-select.
/// </summary>
public class LevelInfoInputData
{
    public LevelConfig Level;
    public BoosterType[] StartBoosters;
    public MilestoneResult PlayerHistory;

    public LevelInfoInputData(LevelConfig level, MilestoneResult result, BoosterType[] startBoosters = null)
    {
        Level = level;
        PlayerHistory = result;
        StartBoosters = startBoosters;
    }
}

public class LevelInfoOutputData
{
    public LevelInfoDialog.Response Response;
    public BoosterType[] StartBoosters;
    /// <summary>
    /// Only meaningful when Response is BUY_BOOSTER.
    /// </summary>
    public BoosterType BuyBooster;
    
    /// <summary>
    /// The one-argument form supplies an empty booster array rather than null.
    /// </summary>
    public LevelInfoOutputData(LevelInfoDialog.Response response) : this(response, new BoosterType[0]) { }
    public LevelInfoOutputData(LevelInfoDialog.Response response, BoosterType[] startBoosters)
    {
        Response = response;
        StartBoosters = startBoosters;
    }
}
