/*
 * Shows the end-of-level result screen. GameResultInputData carries the outcome, score, star rank,
 * earned XP, dragon and objectives into Configure. Configure fills labels, banners and buttons for
 * a win or a loss, then starts the matching intro coroutine. Both intros split the frame's
 * contents into a top and a bottom container, push them off screen by the camera's visible height
 * and tween them back. They then run UpdateDragonProgress, which applies the earned XP to the
 * dragon data, saves it and animates the bar through each level-up and evolution. Button handlers
 * set _result to a Response and call OnClick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using UnityEngine;

/// <summary>
/// Holds the values Configure reads; the constructor copies each argument into its matching field.
/// </summary>
[Serializable]
public class GameResultInputData
{
    #region Members

    public bool Success;
    public LevelConfig LevelConfig;
    public int Score;
    /// <summary>
    /// Stars with an index up to and including this value are shown: 2 shows all three, 0 shows
    /// only the first.
    /// </summary>
    public int ScoreRank;
    /// <summary>
    /// Added to DragonData by UpdateDragonProgress, which can cause several level-ups from one
    /// result.
    /// </summary>
    public int XpEarned;
    public DragonData DragonData;
    public Objectives Objectives;

    #endregion

    #region Public Interface

    public GameResultInputData(bool success, LevelConfig level, int score, int scoreRank, 
                               int xpEarned, DragonData dragonData, Objectives objectives)
    {
        Success = success;
        LevelConfig = level;
        Score = score;
        ScoreRank = scoreRank;
        XpEarned = xpEarned;
        DragonData = dragonData;
        Objectives = objectives;
    }

    #endregion
}

[Serializable]
public class GameResultDialog : BaseDialog<GameResultInputData, GameResultDialog.Response>
{
    #region Members

    /// <summary>
    /// CONTINUE comes from Next, End or back; REPLAY comes from Retry on either outcome; INVITE
    /// comes from the leaderboard's invite callback.
    /// </summary>
    public enum Response
    {
        CONTINUE,
        REPLAY,
        INVITE
    }
    
    public GameObject Background;
    
    //Buttons
    public GameObject ButtonContainer;
    public UIStateToggleBtn ContinueButton;
    public UIButton EndButton;
    public SpriteText ContinueText;
    public SpriteText ReplayText;
    public UIButton WinRetry;

    //Stars
    public GameObject StarsHolder;
    public PackedSprite[] AchievedStars;

    //Objectives
    public GameObject ObjectiveModulePrefab;

    //Frame
    public GameObject Frame;
    public GameObject ResultContainer;
    public SpriteText ResultLabel;
    public SpriteText Score;
    public PackedSprite WinBanner;
    public GameObject[] WinLetters;
    public PackedSprite LossBanner;

    //Dragon
    public Vector3 FamiliarOffset = new Vector3(0f, 50f, 0f);
    /// <summary>
    /// Set as the dragon clone's local scale in SetDragon; the negative x mirrors the dragon
    /// horizontally.
    /// </summary>
    public Vector3 FamiliarScale = new Vector3(-1.4f, 1.4f, 1f);
    public GameObject DragonContainer;

    public GameObject ProgressBarHolder;
    public GameObject[] ProgressBarPrefabs;
    public GameObject[] ProgressBarEffectPrefabs;
    /// <summary>
    /// Created once, from the prefab at the dragon's rune faction index. SetDragon or
    /// UpdateDragonProgress creates it, and AnimateProgressBar and later SetDragon calls reuse it.
    /// </summary>
    private GameObject _currentProgressBar;
    
    //Objective Win/Loss
    public GameObject ObjectivePanelPrefab;

    //Leaderboards
    public GameObject LeaderboardsPrefab;
    private GameObject _leaderboards;

    public GameObject LevelEffectPrefab;
    public GameObject EvolveEffectPrefab;

    public GameObject Perch;

    public DragonController Dragon { get; set; }
    public SpriteText DragonName;
    public SpriteText DragonLevel;

    private bool _success;
    private DragonData _dragonData;
    private int _xpEarned;
    private GameResultInputData _data;

    private GameObject _bottomContainer;
    /// <summary>
    /// Built by whichever intro runs. CreateLeaderboards reparents the leaderboard into the bottom
    /// container, so this container must exist before that call.
    /// </summary>
    private GameObject _topContainer;

    public override void Configure(GameResultInputData data)
    {
        _data = data;
        _dragonData = data.DragonData;
        _xpEarned = data.XpEarned;
        _success = data.Success;
       
        DragonName.Text = string.Empty;
      
       List<GameObject> objs = new List<GameObject>();
        
        if (_success)
        {
            StarsHolder.SetActive(true);
            // Milestone levels show their campaign number; other levels fall back to HumanId.
            ResultLabel.Text = "LEVEL " + (data.LevelConfig.Milestone == null ? data.LevelConfig.HumanId : data.LevelConfig.Milestone.CampaignLevelNumber.ToString());         
            WinBanner.gameObject.SetActive(true);
            LossBanner.gameObject.SetActive(false);
            ContinueText.Text = "NEXT";
            ContinueButton.gameObject.SetActive(true);
            ContinueButton.SetToggleState("Win");
            EndButton.gameObject.SetActive(false);
            WinRetry.gameObject.SetActive(true);
        }
        else
        {
            StarsHolder.SetActive(false);
            float y = 150;
            BaseObjective[] objectives = 
                data.Objectives.PrimaryObjectives;

            // When immediate objectives exist and are complete, all objectives are listed instead
            // of only the primary ones.
            if (data.Objectives.HasImmediateObjectives && data.Objectives.AreImmediateObjectivesComplete)
            {
                objectives = data.Objectives.AllObjectives;
            }

            foreach (BaseObjective goal in objectives)
            {
                GameObject obj = (GameObject)Instantiate(ObjectivePanelPrefab);
                ObjectivePanelController ctrl = obj.GetComponent<ObjectivePanelController>();

                bool isScoreObjective = goal is ScoreObjective;

                if (isScoreObjective)
                {
                    // Score objectives get their description overwritten with the missed target in
                    // red markup; this changes the objective instance itself.
                    goal.Description = "Target score [#FF0000]" + goal.Target +
                                             "[#000000] was not met.";
                }

                ctrl.ObjectiveText.maxWidth = 650;

                // The last argument is false only for score objectives.
                ctrl.Configure(goal, .75f, false, isScoreObjective ? false : true);
                ctrl.transform.parent = Frame.transform;
                // Panels stack downward 125 units apart, starting at y 150: the first sits at 150,
                // the second at 25, the third at -100.
                ctrl.transform.localPosition = new Vector3(-50, y, -1f);

                y -= 125;
                // The panels are handed to BeginLossIntro so they slide in with the bottom
                // container.
                objs.Add(obj);
            }

            ResultLabel.Text = "TOTAL SCORE:";
            WinBanner.gameObject.SetActive(false);
            LossBanner.gameObject.SetActive(true);
            ContinueButton.gameObject.SetActive(true);
            ContinueText.Text = "RETRY";
            ContinueButton.SetToggleState("Lose");
            EndButton.gameObject.SetActive(true);
            WinRetry.gameObject.SetActive(false);

        }
        ContinueButton.EnableToggleState(false);
        
        Score.Text = data.Score.ToString();

        // Needs at least three entries in AchievedStars. Star i is hidden when i exceeds
        // ScoreRank: with ScoreRank 1, stars 0 and 1 show and star 2 is hidden.
        for (int i = 0; i < 3; ++i)
        {
            PackedSprite star = AchievedStars[i];
            star.Hide(i > data.ScoreRank);
        }

        if (_success) 
            StartCoroutine(BeginVictoryIntro());
        else
            StartCoroutine(BeginLossIntro(objs));
    }

    #endregion

    #region Public Interface

    /// <summary>
    /// Back reports CONTINUE on either outcome, the same as End or Next.
    /// </summary>
    public override void BackButtonPressed()
    {
        _result = Response.CONTINUE;
        OnClick();
    }

    #endregion

    #region Private Interface

    IEnumerator BeginLossIntro(List<GameObject> objectives)
    {
        int y = 220;
        // On a loss the frame goes to its final height at once; the victory intro tweens it to the
        // same y 220 instead.
        Frame.transform.localPosition = new Vector3(0f, y, 0f);

        // Depth from the dialog camera to the frame, so the viewport's top and bottom map onto the
        // frame's plane. yDist is then the visible world height at that depth.
        float dist = Frame.transform.position.z - DialogManager.DialogCamera.transform.position.z;

        Vector3 top = DialogManager.DialogCamera.ViewportToWorldPoint(new Vector3(.5f, 1f, dist));
        Vector3 bottom = DialogManager.DialogCamera.ViewportToWorldPoint(new Vector3(.5f, 0f, dist));

        float yDist = top.y - bottom.y;

        _topContainer = new GameObject("Top Container");
        _topContainer.transform.parent = Frame.transform;
        _topContainer.transform.localPosition = Vector3.zero;
        LossBanner.transform.parent = _topContainer.transform;

        // The top group starts half a screen height above its rest position.
        TranslateY(_topContainer.transform, yDist * 0.5f);

        _bottomContainer = new GameObject("Bottom Container");
        _bottomContainer.transform.parent = Frame.transform;
        _bottomContainer.transform.localPosition = Vector3.zero;

        // Everything below the banner moves as one group with the stars, perch, buttons,
        // background, result text, objective panels and leaderboard.
        StarsHolder.transform.parent = _bottomContainer.transform;

        Perch.transform.parent = _bottomContainer.transform;

        ButtonContainer.transform.parent = _bottomContainer.transform;

        Background.transform.parent = _bottomContainer.transform;

        ResultContainer.transform.parent = _bottomContainer.transform;

        foreach (GameObject obj in objectives)
        {
            obj.transform.parent = _bottomContainer.transform;
        }

        CreateLeaderboards();

        // The bottom group starts a full screen height below, so it rises into view.
        TranslateY(_bottomContainer.transform, -yDist);

        SetDragon(_dragonData);

        // The top tween runs for 0.675 s without being awaited. The coroutine waits only on the
        // 0.9 s bottom tween before dragon progress starts.
        StartCoroutine(iTween.MoveTo(_topContainer, iTween.Hash(
                                       "position", Vector3.zero,
                                       "islocal", true,
                                       "time", .5f*1.35f,
                                       "easetype", iTween.EaseType.easeOutSine)));

        yield return StartCoroutine(iTween.MoveTo(_bottomContainer, iTween.Hash(
                                        "position", Vector3.zero,
                                        "islocal", true,
                                        "time", .4f*2.25f,
                                        "easetype", iTween.EaseType.easeOutSine)));

        StartCoroutine(UpdateDragonProgress());

        // PlaySadDragon waits another 1.2 s, so the sad animation overlaps the progress bar
        // filling.
        StartCoroutine(PlaySadDragon());
    }

    IEnumerator BeginVictoryIntro()
    {
        float dist = Frame.transform.position.z - DialogManager.DialogCamera.transform.position.z;

        Vector3 top = DialogManager.DialogCamera.ViewportToWorldPoint(new Vector3(.5f, 1f, dist));
        Vector3 bottom = DialogManager.DialogCamera.ViewportToWorldPoint(new Vector3(.5f, 0f, dist));

        float yDist = top.y - bottom.y;

        _topContainer = new GameObject("Top Container");
        _topContainer.transform.parent = Frame.transform;
        _topContainer.transform.localPosition = Vector3.zero;
        WinBanner.transform.parent = _topContainer.transform;

        foreach (GameObject go in WinLetters)
        {
            go.SetActive(false);
        }

        // The banner starts a full screen height above. Its letters are hidden so TweenLetters can
        // reveal them once the banner lands.
        TranslateY(_topContainer.transform, yDist);
       
        _bottomContainer = new GameObject("Bottom Container");
        _bottomContainer.transform.parent = Frame.transform;
        _bottomContainer.transform.localPosition = Vector3.zero;

        StarsHolder.transform.parent = _bottomContainer.transform;

        Perch.transform.parent = _bottomContainer.transform;

        ButtonContainer.transform.parent = _bottomContainer.transform;

        Background.transform.parent = _bottomContainer.transform;

        ResultContainer.transform.parent = _bottomContainer.transform;

        CreateLeaderboards();

        TranslateY(_bottomContainer.transform, -yDist);

        // Buttons stay hidden until the score has counted up.
        ButtonContainer.SetActive(false);


        // Clears the score Configure wrote, since the count-up below rewrites it from 0.
        Score.Text = string.Empty;
        // Earned stars are deactivated so AnimateStars can pop them in one by one; unearned ones
        // stay hidden from Configure.
        for (int i = 0; i <= _data.ScoreRank; ++i)
        {
            AchievedStars[i].gameObject.SetActive(false);
        }

        SetDragon(_dragonData);

        // The sequence starts with a 0.6 s banner spring, then the letters. Next the bottom group
        // slides up over 0.48 s, not awaited, while the frame springs to y 220 after a 0.468 s
        // delay. Finally the score counts up over 0.9 s.
        yield return StartCoroutine(iTween.MoveTo(_topContainer, iTween.Hash(
                                                "position", Vector3.zero,
                                                "islocal", true,
                                                "time", .6f,
                                                "easetype", iTween.EaseType.spring)));
        yield return StartCoroutine(TweenLetters());

        StartCoroutine(iTween.MoveTo(_bottomContainer, iTween.Hash(
                                        "position", Vector3.zero,
                                        "islocal", true,
                                        "time", .4f*1.2f,
                                        "easetype", iTween.EaseType.linear)));

        int y = 220;
        yield return StartCoroutine(iTween.MoveTo(Frame, iTween.Hash(
                                       "position", new Vector3(0f, y, 0f),
                                       "islocal", true,
                                       "time", .3f,
                                       "delay", .4f * 1.17f,
                                       "easetype", iTween.EaseType.spring)));

        // ValueTo calls UpdateScore by name on this object with each tweened value.
        yield return StartCoroutine(iTween.ValueTo(gameObject, iTween.Hash(
                                            "from", 0f,
                                            "to", (float)_data.Score,
                                            "time", .75f*1.2f,
                                            "onupdate", "UpdateScore")));

        // Stars, the happy animation and the XP bar start together without waiting on each other.
        StartCoroutine(AnimateStars(.75f*1.2f));
        Dragon.PlayHappyWin(_dragonData.Age);
        StartCoroutine(UpdateDragonProgress());

        ButtonContainer.SetActive(true);
       
        // Labels start fully transparent and both buttons at zero scale. Retry fades and scales
        // after a 0.6 s delay; Next starts at once.
        ReplayText.SetColor(new Color(0f,0f,0f,0f));
        ContinueText.SetColor(new Color(0f,0f,0f,0f));

        ContinueButton.transform.localScale = Vector3.zero;
        WinRetry.transform.localScale = Vector3.zero;

        StartCoroutine(iTween.ValueTo(gameObject, iTween.Hash(
                                            "from", 0f,
                                            "to", 1f,
                                            "time", .6f,
                                            "delay", .6f,
                                            "onupdate", "FadeReplay")));

        StartCoroutine(iTween.ValueTo(gameObject, iTween.Hash(
                                            "from", 0f,
                                            "to", 1f,
                                            "time", .75f*1.2f,
                                            "onupdate", "FadeContinue")));

        StartCoroutine(iTween.ScaleTo(WinRetry.gameObject, iTween.Hash(
                                        "scale", Vector3.one,
                                        "islocal", true,
                                        "time", .6f,
                                        "delay", .6f,
                                        "easetype", iTween.EaseType.spring)));

        // Next grows to 1.2 rather than 1. The coroutine waits on it so the pulse starts from that
        // scale.
        yield return StartCoroutine(iTween.ScaleTo(ContinueButton.gameObject, iTween.Hash(
                                        "scale", new Vector3(1.2f, 1.2f, 1f),
                                        "islocal", true,
                                        "time", .75f*1.2f,
                                        "easetype", iTween.EaseType.spring)));

        PulseAnimator anim = ContinueButton.gameObject.GetComponent<PulseAnimator>();

        // The pulse is optional; without a PulseAnimator the button stays at 1.2.
        if (anim != null)
        {
            anim.InitPulse(ContinueButton.transform.localScale);
        }
    }

    IEnumerator TweenLetters()
    {
        // Each letter's duration shrinks by 10%, and the next letter starts at 90% of the current
        // one. So letters speed up and overlap slightly: 0.15, 0.135, 0.1215 s and so on.
        float time = .15f;
        for (int i = 0; i < WinLetters.Length; ++i)
        {
            GameObject letter = WinLetters[i];
            letter.SetActive(true);

            Vector3 pos = letter.transform.localPosition;
            letter.transform.localScale = new Vector3(2f, 2f, 1f);

            // The spread is centred on the word. With 6 letters dir runs from -3 to 2, so the
            // first starts 30 units left and the last 20 right. Each also starts 40 units up at
            // double scale, then tweens back to its stored position.
            float dir = i - WinLetters.Length * .5f;
            TranslateX(letter.transform, dir * 10f);
            TranslateY(letter.transform, 40f);
          
            StartCoroutine(iTween.ScaleTo(letter, iTween.Hash(
                                               "scale", Vector3.one,
                                               "islocal", true,
                                               "time", time)));

            StartCoroutine(iTween.MoveTo(letter, iTween.Hash(
                                               "position", pos,
                                               "islocal", true,
                                               "time", time)));

            StartCoroutine(FadeLetter(letter, time));

            yield return new WaitForSeconds(time * .9f);

            time *= .9f;
        }
    }

    IEnumerator FadeLetter(GameObject obj, float time)
    {
        float passed = 0f;
        // Measured in real time, so the fade is not slowed or stopped by Time.timeScale.
        float last = Time.realtimeSinceStartup;

        PackedSprite sprite = obj.GetComponent<PackedSprite>();

        while (passed < time)
        {
            passed += Time.realtimeSinceStartup - last;
            last = Time.realtimeSinceStartup;

            // Alpha rises linearly from 0 to 1 over the given time.
            float val = passed / time;
            sprite.SetColor(new Color(1f, 1f, 1f, val));
            
            yield return null;
        }

        // The last frame inside the loop still has alpha below 1, so full opacity is set
        // explicitly.
        sprite.SetColor(new Color(1f, 1f, 1f, 1f));
    }

    /// <summary>
    /// Called by name from the ValueTo tween; black text with alpha going from 0 to 1.
    /// </summary>
    void FadeContinue(float val)
    {
        ContinueText.SetColor(new Color(0f, 0f, 0f, val));
    }

    /// <summary>
    /// Called by name from the delayed ValueTo tween, the same way as FadeContinue.
    /// </summary>
    void FadeReplay(float val)
    {
        ReplayText.SetColor(new Color(0f, 0f, 0f, val));
    }

    IEnumerator AnimateStars(float totalTime)
    {
        // Each star gets a third of the total whatever the rank: with 0.9 s each star takes 0.3 s,
        // so a single star finishes in 0.3 s.
        float time = totalTime / 3f;

        for (int i = 0; i <= _data.ScoreRank; ++i)
        {
            AchievedStars[i].gameObject.SetActive(true);
            AchievedStars[i].transform.localScale = new Vector3(2f, 2f, 1f);
            Vector3 pos = AchievedStars[i].transform.localPosition;

            // Star 0 starts 80 units left, star 1 centred and star 2 80 right. All start 120 up,
            // 50 lower on z and at double scale.
            float dir = i - 1;
            TranslateX(AchievedStars[i].transform, dir * 80f);
            TranslateY(AchievedStars[i].transform, 120f);
            TranslateZ(AchievedStars[i].transform, -50f);

            // The sound chosen rises with the star index.
            if (i == 0)
                GlobalAudio.Play("Star_One");
            else if (i == 1)
                GlobalAudio.Play("Star_Two");
            else
                GlobalAudio.Play("Star_Three");
            
            StartCoroutine(iTween.MoveTo(AchievedStars[i].gameObject, iTween.Hash(
                                            "position", pos,
                                            "islocal", true,
                                            "time", time)));

            // Waits on the scale tween, which has the same length as the move, before the next
            // star starts.
            yield return StartCoroutine(iTween.ScaleTo(AchievedStars[i].gameObject, iTween.Hash(
                                                "scale", Vector3.one,
                                                "islocal", true,
                                                "time", time)));

            
            
        }
    }

    void UpdateScore(float val)
    {
        // Floors the tweened value, so the label shows only whole numbers.
        Score.Text = Mathf.FloorToInt(val).ToString();
    }
    
    /// <summary>
    /// Offsets are added in local space, relative to the parent; TranslateX and TranslateZ work the
    /// same way on their axes.
    /// </summary>
    void TranslateY(Transform trans, float y)
    {
        Vector3 v = trans.localPosition;
        v.y += y;
        trans.localPosition = v;
    }

    void TranslateX(Transform trans, float x)
    {
        Vector3 v = trans.localPosition;
        v.x += x;
        trans.localPosition = v;
    }

    void TranslateZ(Transform trans, float z)
    {
        Vector3 v = trans.localPosition;
        v.z += z;
        trans.localPosition = v;
    }

    #endregion

    #region iTween callbacks

    public override void AnimateIn()
    {
        // Shows the dialog at once without tweening. A non-unit _scale applies to x and y only,
        // keeping z at 1.
        if (_scale != 1f)
        {
            transform.localScale = new Vector3(_scale,_scale,1f);
        }

        gameObject.SetActive(true);
    }

    private IEnumerator PlaySadDragon()
    {
        yield return new WaitForSeconds(1.2f);
        Dragon.PlaySadLose(_dragonData.Age);
    }

    #endregion
   
    #region Leaderboards
    
    private void CreateLeaderboards()
    {
        bool connected = ChaosSocial.Instance.IsConnected(ProviderType.Facebook);
        // In the scene named Game the leaderboard is skipped unless Facebook is connected or the
        // fake-friends admin flag is set. Other scenes always create it.
        if (Application.loadedLevelName == "Game" && !connected && !AdminFlags.IsSet("adminFlagFakeFacebookFriends"))
            return;
        
        _leaderboards = (GameObject)Instantiate(LeaderboardsPrefab);
        LevelLeaderboards ctrl = _leaderboards.GetComponent<LevelLeaderboards>();
        ctrl.Init(_data.LevelConfig.Milestone);
        _leaderboards.transform.parent = Frame.transform;
        // Placed in the frame's local space first, so the offset is relative to the frame. It is
        // then reparented to the bottom container, which keeps its world position, so it slides in
        // with that group.
        _leaderboards.transform.localPosition = new Vector3(0, -850, -50);
        ctrl.SetInviteCallback(OnInvite);
        _leaderboards.transform.parent = _bottomContainer.transform;
    }

    /// <summary>
    /// Invite callback from the leaderboard; closes the dialog with INVITE.
    /// </summary>
    private void OnInvite()
    {
        _result = Response.INVITE;
        OnClick();
    }

    #endregion

    #region Progress Bar Animation

    IEnumerator AnimateProgressBar(float start, float end)
    {
        // Timing scales with the span: 2 s and 100 steps per full bar. From 0.3 to 1.0 that gives
        // 1.4 s in 70 steps of 0.02 s. Spans under 0.01 give zero steps, so the loop is skipped
        // and the bar jumps straight to end.
        float distance = end - start;
        float time = distance * 2f;
        int increments = (int)(100f * distance);
        float dt = time / (float)increments;

        GameObject instance = null;
        // The glow uses the prefab at the dragon's rune faction index and is parented to the bar
        // so it moves with it.
        if (ProgressBarEffectPrefabs != null && ProgressBarEffectPrefabs.Length > 0)
        {
            DragonMetadata data = DragonAcademyController.DragonConfig.GetDragonMetadata(_dragonData.DragonId);
            instance = (GameObject)Instantiate(ProgressBarEffectPrefabs[(int)data.RuneFaction]);
            SceneUtils.SetLayerRecursively(instance.transform,"Dialogs");
            instance.transform.parent = _currentProgressBar.transform;
        }

        UIProgressBar progressBar = _currentProgressBar.GetComponent<UIProgressBar>();

        for (int i=0; i<increments; ++i)
        {
            progressBar.Value = Mathf.Lerp(start, end, (float)i / (float)increments);

            if (instance != null)
            {
                Vector3 pos = Vector3.zero;
                pos.z -= 10;
                // Keeps the glow at the fill's leading edge: Value 0 puts it at -width/2 and Value
                // 1 at +width/2, 10 units toward -z.
                pos.x += progressBar.width * .5f - (1f - progressBar.Value) * progressBar.width;
                instance.transform.localPosition = pos;
            }

            yield return new WaitForSeconds(dt);
        }

        // Sets end exactly, since the loop stops one step short of it.
        progressBar.Value = end;

        if (instance != null)
            Destroy(instance);
    }

    void SetDragon(DragonData data, bool resetExisting=false)
    {
        SetDragon(data.DragonId, data.Age, data.Level, data.LevelProgress, resetExisting);
    }

    void SetDragon(string dragonId, DragonAge age, int level, float levelProgress, bool resetExisting=false)
    {
        // Without resetExisting, the method returns when a dragon already exists, so repeated
        // calls keep the current one.
        if (Dragon != null && resetExisting)
        {
            // destroy and recreate the dragon controller with new paramters
            Destroy(Dragon.gameObject);
        }
        else if (Dragon != null)
        {
            return;
        }

        // get the dragon prefab
        var prefab = DragonConfig.GetDragonPrefab(dragonId, age);

        // instantiate the dragon prefab
        var clone = (GameObject)Instantiate(prefab, DragonContainer.transform.position, Quaternion.identity);
        // Spawned at the container's world position before parenting, so it sits at the
        // container's origin.
        clone.transform.parent = DragonContainer.transform;

        // get the dragon controller
        Dragon = clone.GetComponent<DragonController>();
        Dragon.Init();

        // set the dragon controller scale
        clone.transform.localScale = FamiliarScale;

        //set layers
        SceneUtils.SetLayerRecursively(DragonContainer.transform,"Dialogs");
        
        DragonName.Text = string.Empty;
        // Shows the level passed in. UpdateDragonProgress overwrites it with the final level once
        // its animations end.
        DragonLevel.Text = level.ToString();

        // The bar is built only once; a later rebuild, such as on evolution, only sets its value.
        if (_currentProgressBar == null)
        {
            DragonMetadata data = DragonAcademyController.DragonConfig.GetDragonMetadata(dragonId);
            _currentProgressBar = (GameObject)Instantiate(ProgressBarPrefabs[(int)data.RuneFaction]);
            _currentProgressBar.transform.parent = ProgressBarHolder.transform;
            _currentProgressBar.transform.localPosition = new Vector3(0f, 0f, -30f);
        }

        _currentProgressBar.GetComponent<UIProgressBar>().Value = levelProgress;
    }

    /// <summary>
    /// Both intros call SetDragon first, so the SetDragon call here returns at once, and the bar
    /// block runs only if no bar exists yet.
    /// </summary>
    IEnumerator UpdateDragonProgress()
    {
        // set the dragon
        SetDragon(_dragonData, false);

        // create progress bar
        if (_currentProgressBar == null)
        {
            DragonMetadata data = DragonAcademyController.DragonConfig.GetDragonMetadata(_dragonData.DragonId);
            _currentProgressBar = (GameObject)Instantiate(ProgressBarPrefabs[(int)data.RuneFaction]);
            _currentProgressBar.transform.parent = ProgressBarHolder.transform;
            _currentProgressBar.transform.localPosition = new Vector3(0f, 0f, -30f);
        }

        // get progress bar
        UIProgressBar progressBar = _currentProgressBar.GetComponent<UIProgressBar>();

        // init level play data
        int currentLevel = _dragonData.Level;
        // The starting level and progress are kept because the bar animation replays from them,
        // while _dragonData already holds the end state.
        float currentLevelProgress = _dragonData.LevelProgress;
        int levelUps = 0;

        // apply local progress
        int xp = _xpEarned;
        // Spends the earned XP one level at a time while the level is at most MaxLevel. With 120
        // XP and 50 remaining, the dragon levels up with 70 left. If the next level needs 100, the
        // 70 is added and the loop ends with one level-up. All changes go into _dragonData itself.
        while (xp > 0 && _dragonData.Level <= DragonAcademyController.DragonConfig.MaxLevel)
        {
            // get xp needed for the next level (if any)
            int xpNext = _dragonData.XpRemaining;
            if (xp >= xpNext)
            {
                _dragonData.Xp += xpNext;
                
                xp -= xpNext;
                // levelUps drives the replay loop below. For each level the bar fills to 1 from
                // the saved progress, the dragon cheers in its pre-level age, and the bar restarts
                // at 0.
                levelUps++;
                _dragonData.Level++;
            }
            else
            {
                // just add the xp, no level up
                _dragonData.Xp += xp;
                xp = 0;
            }
        }

        // save progress locally
        Account.SaveLocal(false);

        // set progress bar to current level progress
        progressBar.Value = currentLevelProgress;

        // handle level ups
        for (int i = 0; i < levelUps; ++i )
        {
        	// get dragon evolve age
            DragonAge prevAge = DragonAcademyController.DragonConfig.ComputeDragonAge(currentLevel);

            // increment level
            currentLevel++;

            // check evolve
            DragonAge newAge = DragonAcademyController.DragonConfig.ComputeDragonAge(currentLevel);

            // animate progress bar up
            yield return StartAndWaitFor(AnimateProgressBar(currentLevelProgress, 1f));

            // reset progress bar and trigger level event
            currentLevelProgress = 0f;

            // make dragon cheer
            Dragon.PlayHappy(prevAge);

			// spawn level up event
            GameObject levelup = (GameObject) Instantiate(LevelEffectPrefab, DragonContainer.transform.position + new Vector3(0,100f,10f), Quaternion.identity);

            // Level-up effects go to the Dialogs layer, like the dragon and the bar glow.
            SceneUtils.SetLayerRecursively(levelup.transform,"Dialogs");

            GlobalAudio.Play("XP_Gain");
            // spawn the evolve event
            if (newAge != prevAge)
            {
                // Evolution happens when ComputeDragonAge differs before and after the step. The
                // new dragon appears 2.81 s after this effect spawns; it is built with
                // resetExisting so the old one is destroyed, and the bar is set to full.
                GameObject evolvefx = (GameObject)Instantiate(EvolveEffectPrefab, DragonContainer.transform.position + new Vector3(0f, 75f, -10f), Quaternion.identity);
                SceneUtils.SetLayerRecursively(evolvefx.transform, "Dialogs");
                // wait a bit
                yield return new WaitForSeconds(2.81f);

                GlobalAudio.Play("Dragon_Evolve");
                // set the new dragon
                SetDragon(_dragonData.DragonId, newAge, currentLevel, 1f, true);
            }

            // wait a little
            yield return new WaitForSeconds(.1f);
        }

        // animate progress bar to final value
        yield return StartAndWaitFor(AnimateProgressBar(currentLevelProgress, _dragonData.LevelProgress));

        // The final level is written only after every animation, since earlier SetDragon calls
        // left the starting or an intermediate level on screen.
        DragonLevel.Text = _dragonData.Level.ToString();
	}

    #endregion

    #region Actions

    public void OnContinueClick()
    {
        // On a win the main button is Next and reports CONTINUE; on a loss it is Retry and reports
        // REPLAY, matching the text Configure set.
        if (_success)
        {
            _result = Response.CONTINUE;
            OnClick();
        }
        else
        {
            _result = Response.REPLAY;
            OnClick();
        }
    }

    /// <summary>
    /// This Retry button is shown only on a win.
    /// </summary>
    public void OnWinRetryClick()
    {
        _result = Response.REPLAY;
        OnClick();
    }

    /// <summary>
    /// The End button is shown only on a loss.
    /// </summary>
    public void OnEndClick()
    {
        _result = Response.CONTINUE;
        OnClick();
    }

    #endregion
}
