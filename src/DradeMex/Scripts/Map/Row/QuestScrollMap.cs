/*
 * Builds one quest's page on the scrollable map. Load places a pooled milestone marker for every
 * milestone and sets its stars and lock state. For pages up to one past the last unlocked quest,
 * it then adds the end gate, the caged wobblin and its star progress group, and starts the
 * tutorial and offer checks. The star total becomes a 0-to-1 fraction that is shared by the cage
 * and the progress group, and SetStarProgress and CheckWobblinGooGuide later animate or read it.
 * The guide coroutines depend on fields that Load sets (Quest, _questPOIs, _woblin,
 * ProgressGroup), so Load must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class QuestScrollMap : QuestScrollItem
{
    private const float MASK_SCALE_RATIO = 1f;
    /// <summary>
    /// Key names for flags kept in LocalStorage, so a guide marked with one stays seen across
    /// sessions; SEEN_WOBBLIN_GOO_GUIDE and SEEN_UNLOCK_CHAPTERS are written in this class.
    /// </summary>
    public const string SEEN_EPISODE_BOOK_WIN = "SeenEpisodeBookWin";
    public const string SEEN_WOBBLIN_GOO_GUIDE = "SeenWobblinGooGuide";
    public const string SEEN_UNLOCK_CHAPTERS = "SeenUnlockChapters";
    public const string SEEN_EPISODE_INTRO = "SeenEpisodeDialogIntro";
    /// <summary>
    /// Static, so these flags are shared by every map page and last for the whole run; each intro
    /// dialog is shown at most once per run.
    /// </summary>
    private static bool SeenWelcomeToAcademy = false;
    private static bool SeenZomblinIntroInSession = false;
    private static bool SeenAquaIntroInSession = false;
    private static bool SeenMainIntro = false;

	public GameObject QuestPOIPrefab;
    public GameObject QuestEndPOIPrefab;
    public GameObject ProgressGroupPrefab;
    /// <summary>
    /// Public static flags shared across pages; Load clears CameFromBoard at its end, and
    /// CheckFacebookOffer sets SeenFBOffer so the offer or invite prompt appears at most once per
    /// run.
    /// </summary>
    public static bool CameFromBoard = false;
    public static bool NewlyUnlocked = false;
    public static bool SeenFBOffer = false;

    public GameObject MapNameFlourish;
    private GameObject _nextMapIndicator;
	private GameObject _distantFriendsPics;

    public GameObject QuestNameText;
    public GameObject FXLayer;

    public QuestEndPOI QuestEnd { get; private set; }

    /// <summary>
    /// Markers for the loaded quest, in the order of quest.Milestones; GetPOI indexes into this
    /// list by milestone index.
    /// </summary>
    private List<MilestonePOI> _questPOIs;

    public Transform WoblinLocation;
    public GameObject WoblinCagePrefab;

    /// <summary>
    /// Set only by SetupWoblin; when it stays null, Load skips the progress group and the wobblin
    /// intro guide does not run.
    /// </summary>
    private GameObject _woblin;
    private GameObject _wobblinButton;
    public WoblinCage WoblinCage;
    public StarProgressGroup ProgressGroup;

    private ObjectPool _objectPool;

    public override void Load(Quest quest)
    {
        // Stops any coroutine started by this name on this component, so a reused page does not
        // keep running it from an earlier quest.
        StopCoroutine("ShowMapName");

        if (quest == null)
        {
            return;
        }

        Quest = quest;

        QuestHistory questHistory = QuestUtils.GetQuestHistory(quest);
        Quest lastUnlockedQuest = QuestUtils.GetLastUnlockedQuest(quest.Campaign);

        // determine if all quests are made visible based on the player level
        bool isPageMade = quest.QuestIndex <= lastUnlockedQuest.QuestIndex + 1;
        bool isCurrentQuest = (quest == lastUnlockedQuest);

        GameFaction questFaction = Utils.GetEnumByValue(Quest.FactionNum);
        Color questFactionColor = Utils.FactionColors[questFaction];

        Analytics.TrackQuestView(quest);

        // determine the last completed milestone
        Milestone lastPlayedMilestone = (QuestController.LastGame != null)
            ? QuestUtils.GetMilestone(QuestController.LastGame.QuestIndex, QuestController.LastGame.MilestoneIndex)
            : null;

        // determine which milestones can be attempted
        Milestone lastActiveMilestone = QuestUtils.GetLastActiveMilestone(quest);

        // set the stars and fb status of each milestone
        int starTotal = 0;
        _questPOIs = new List<MilestonePOI>();
        ObjectPool pool = GetObjectPool();

        foreach (Milestone milestone in quest.Milestones)
        {
            MilestoneResult milestoneResult =
                Account.Instance.PrivateData.CampaignHistory.GetMilestoneResult(milestone);

            // Markers come from the shared "Quests" pool and must go back through
            // ReturnObjectsToPool, not be destroyed.
            MilestonePOI poi = pool.Instantiate<MilestonePOI>("QuestPOI", transform);
            poi.transform.localPosition = GetPOIPosition(milestone.Position);

            // For the milestone of the most recent game, the marker shows the star count from
            // before that game instead of the stored result, and the page total is summed the same
            // way.
            int starsEarned = milestone == lastPlayedMilestone
                ? QuestController.LastGame.PreviousStars
                : milestoneResult.StarsEarned;

            starTotal += starsEarned;
            poi.Load(milestone, Quest.FactionNum, starsEarned, false);
            poi.Quest = quest;
            poi.Milestone = milestone;

            // A marker is unlocked only when the quest has history, that history is unlocked, and
            // the milestone index does not pass the last active milestone; a null history locks
            // every marker.
            bool isUnlocked = (questHistory != null && questHistory.IsUnlocked && !(milestone.MilestoneIndex > lastActiveMilestone.MilestoneIndex));
            poi.SetLocked(!isUnlocked);
            poi.PositionFBPics(!isUnlocked);
           
            _questPOIs.Add(poi);
        }

        if (!isPageMade)
        {
            return;
        }

        // quest end POI
        if (QuestUtils.HasQuestGateRequirements(quest))
        {
            QuestEnd = ObjUtils.Instantiate<QuestEndPOI>(QuestEndPOIPrefab, transform);
            QuestEnd.transform.localPosition = GetPOIPosition(quest.EndMarkerPosition);
            QuestEnd.SetQuest(Quest);

            // With the gate unlocked, the end marker stays locked and shows no diploma until every
            // milestone is completed; without it, the marker is locked and a dimmed shining
            // diploma is shown.
            if (questHistory != null && questHistory.IsGateUnlocked)
            {
                QuestEnd.SetLocked(!questHistory.AreAllMilestonesCompleted);
                QuestEnd.ShowDiploma(questHistory.AreAllMilestonesCompleted);
            }
            else
            {
                QuestEnd.SetLocked(true);
                QuestEnd.ShowShiningDiploma(0.27f, Color.white);
            }
        }

        // quest progress indicator
        float totalProgress = quest.StarCount == 0 ? 0f : ((float)starTotal / (float)quest.StarCount);

        // setup wobblin
        SetupWoblin(questFactionColor, totalProgress);

        // The progress group exists only alongside a wobblin, and it shares that wobblin's cage so
        // later animations can fill the cage.
        if (_woblin != null)
        {
            // set the up star progress
            ProgressGroup = ObjUtils.Instantiate<StarProgressGroup>(ProgressGroupPrefab,
                this.transform);

            // The progress group is placed at a fixed local offset above the page and toward the
            // camera.
            ProgressGroup.transform.localPosition = new Vector3(0, 450, -300);
            ProgressGroup.WoblinCage = WoblinCage;
            ProgressGroup.SetProgress(totalProgress);
        }
        
        // The wobblin and episode-key guides run only on the current quest of the main campaign,
        // while the campaign intro guide below runs on any page.
        if (QuestController.CurrentCampaign.Id == "main" && isCurrentQuest)
        {
            CheckGuides();
        }

        StartCoroutine("CheckCampaignIntroGuide");
        EnableWobblinButton();
        CheckFacebookOffer();
        CameFromBoard = false;
    }

    /// <summary>
    /// Finds the first ObjectPool named "Quests" in the scene and caches it; if none is found, it
    /// returns null and searches again on the next call.
    /// </summary>
    private ObjectPool GetObjectPool()
    {
        if (_objectPool == null)
        {
            ObjectPool[] pools = (ObjectPool[])FindObjectsOfType(typeof(ObjectPool));
            foreach (ObjectPool pool in pools)
            {
                if (pool.Name == "Quests")
                {
                    _objectPool = pool;
                    break;
                }
            }
        }
        return _objectPool;
    }

    /// <summary>
    /// Facebook pictures are removed before each marker goes back to the pool, so a reused marker
    /// starts without them. Does nothing when Load has not built the list yet.
    /// </summary>
    public void ReturnObjectsToPool()
    {
        if (_questPOIs != null)
        {
            ObjectPool pool = GetObjectPool();
            foreach (MilestonePOI poi in _questPOIs)
            {
                poi.RemoveFBPics();
                pool.ReturnToPool(poi.gameObject);
            }
        }
    }

    //updates the areana star progress with an animation
    public IEnumerator SetStarProgress(float progress)
    {
        if (ProgressGroup != null && ProgressGroup.gameObject.activeSelf)
        {
            yield return StartCoroutine(ProgressGroup.AnimateProgress(progress));
        }
        else
        {
            yield return null;
        }
    }

    public void ShowStarsLeft()
    {
        foreach (MilestonePOI poi in _questPOIs)
        {
            poi.ShowStarsLeft();
        }
    }

    private IEnumerator OnStarFilled(StarProgress star, float totalProgress)
    {
        GlobalAudio.Play("Wobblin_Encased");
        if (WoblinCage != null)
        {
            yield return StartCoroutine(WoblinCage.SetPercentComplete(totalProgress, true));
        }
    }

    public MilestonePOI GetPOI(Milestone milestone)
    {
        return GetPOI(milestone.MilestoneIndex);
    }

    /// <summary>
    /// Out-of-range indexes return null; _questPOIs must already be filled by Load. The overload
    /// taking a Milestone expects its MilestoneIndex to match its position in quest.Milestones.
    /// </summary>
    public MilestonePOI GetPOI(int index)
    {
        if (index < 0 || index >= _questPOIs.Count)
        {
            return null;
        }

        return _questPOIs[index];
    }

    /// <summary>
    /// Map coordinates are doubled into local space, and depth is derived from Y so markers higher
    /// on the page sit further back; for example (10, 40) becomes (20, 80, -126). A null position
    /// is treated as the origin.
    /// </summary>
    private Vector3 GetPOIPosition(WorldPosition pos)
    {
        if (pos == null)
        {
            pos = new WorldPosition(){X = 0, Y=0};
        }
        return new Vector3((pos.X * 2), (pos.Y * 2), -146 + pos.Y/2 );
    }

    private void SetupWoblin(Color factionColor, float percentComplete)
    {
        // Without a wobblin type or an anchor, nothing is built and _woblin stays null, which
        // turns off the progress group and the wobblin intro.
        if (string.IsNullOrEmpty(Quest.WoblinType) || WoblinLocation == null) return;

        VirtualAnimatedFamiliar wobblinPlaceholder = AnimatedFamiliarManager.Instance.CreateVirtual(Quest.WoblinType, WoblinLocation, new Vector3(0.4f, 0.4f, 1f));
        _woblin = wobblinPlaceholder.gameObject;

        // setup cage
        GameObject cage = (GameObject)Instantiate(WoblinCagePrefab,
            WoblinLocation.position + new Vector3(0f, 0f, 10f), Quaternion.identity);

        cage.transform.parent = WoblinLocation;
        WoblinCage = cage.GetComponent<WoblinCage>();
        WoblinCage.Woblin = wobblinPlaceholder;
        // The cage is set to the starting fill without animation (false); later fills pass true.
        StartCoroutine(WoblinCage.SetPercentComplete(percentComplete, false));

        // The anchor is scaled up by 1.2 after the cage is attached, so the wobblin, the cage and
        // the button created below all share this scale.
        WoblinLocation.localScale = new Vector3(1.2f, 1.2f, 1f);

        // setup enabled button
        GameObject prefab = (GameObject)Resources.Load("Prefabs/WhiteButton", typeof(GameObject));
        // A generic white button loaded from Resources sits 40 units above the wobblin as its tap
        // target; EnableWobblinButton connects it to OnWobblinPressed.
        _wobblinButton = (GameObject)Instantiate(prefab);
        _wobblinButton.name = "WobblinButton";

        _wobblinButton.transform.parent = WoblinLocation.transform;
        _wobblinButton.transform.localPosition = new Vector3(0, 40, -2);
        

        // The reflection check only tests that the Quest type has a WoblinDirection property.
        // "left" keeps the current x scale, and any other non-null value mirrors the wobblin
        // horizontally by negating x.
        PropertyInfo wobblinDir = Quest.GetType().GetProperty("WoblinDirection");
        if (wobblinDir != null && Quest.WoblinDirection != null)
        {
            WoblinLocation.transform.localScale = new Vector3(((Quest.WoblinDirection == "left") ? 1 : -1) * WoblinLocation.transform.localScale.x, WoblinLocation.transform.localScale.y, WoblinLocation.transform.localScale.z);   
        }
    }

    private void CheckGuides()
    {
        StartCoroutine("CheckWobblinIntroGuide");
        StartCoroutine("CheckEpisodeKeyGuide");
    }

    private void CheckFacebookOffer()
    {
        // Skipped while any dialog is open. The flag is set before the config check, so a disabled
        // offer still counts as seen for this run.
        if (!SeenFBOffer && UIScript.CurrentDialog == null)
        {
            Milestone activeMilestone = QuestUtils.GetLastActiveMilestone();

            if (!ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
            {
                // When not connected, the connect offer appears only from the earliest reward
                // quest on, at the reward milestone, and only if the reward was never granted.
                if (activeMilestone.Quest.QuestIndex >= WebUtils.EARLIEST_FB_REWARD_QUEST
                    && activeMilestone.MilestoneIndex == WebUtils.FB_REWARD_MILESTONE
                    && !LocalStorage.Instance.HasKey(WebUtils.GRANTED_FB_OFFER))
                {
                    SeenFBOffer = true;
                    OfferConfig cfg = DataCache.Find<OfferConfig>("fb_connect");
                    if(cfg.Enabled)
                        StartCoroutine(DialogManager.Instance.ShowFacebookOfferDialog());
                }
            }
            else 
            {
                // When already connected, the invite prompt appears instead, from its own earliest
                // quest on and at its own milestone.
                if (activeMilestone.Quest.QuestIndex >= WebUtils.EARLIEST_INVITE_PROMPT_QUEST
                    && activeMilestone.MilestoneIndex == WebUtils.INVITE_PROMPT_MILESTONE)
                {
                    SeenFBOffer = true;
                    StartCoroutine(DialogManager.Instance.ShowInvitePromptDialog());
                }
            }
        }
    }

    public IEnumerator CheckEpisodeKeyGuide()
    {
        if (QuestController.CurrentCampaign.Id == "main")
        {
            // CampaignLevelNumber counts levels across the whole campaign. If
            // CAMPAIGNS_UNLOCK_LEVEL is N, levels up to N show the locked episodes book, and
            // exactly level N+1 shows the unlock sequence once.
            int absoluteLevel = QuestUtils.GetLastActiveMilestone().CampaignLevelNumber;

            if (absoluteLevel < QuestController.CAMPAIGNS_UNLOCK_LEVEL + 1)
            {
                QuestEvent.FireEvent<QuestEvent>(new QuestEvent(QuestEventType.SHOW_EPISODES_LOCK, null, null, null));
            }
            else if (!LocalStorage.Instance.HasKey(SEEN_UNLOCK_CHAPTERS) &&
                absoluteLevel == QuestController.CAMPAIGNS_UNLOCK_LEVEL + 1)
            {
                    // The flag is stored before the two-second wait and the dialog, so leaving
                    // early still prevents a repeat.
                    LocalStorage.Instance.StoreInt(SEEN_UNLOCK_CHAPTERS, 1);
                    QuestEvent.FireEvent<QuestEvent>(
                        new QuestEvent(QuestEventType.GLOW_EPISODES, null, null, null));
                    QuestEvent.FireEvent<QuestEvent>(
                        new QuestEvent(QuestEventType.SHOW_KEY_ON_BOOK, null, null, null));

                    // The pause lets the glow and key events play before the dialog lock is
                    // released and the dialog opens.
                    yield return new WaitForSeconds(2f);
                    DialogManager.Unlock();

                    Analytics.TrackMapGuideView("book_key_found");

                    String dialogText = "[#000000]You've unlocked the [#FF0000]Book of Chapters[#000000]! Click the book to see more adventures!";
                    yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog(dialogText, string.Empty, false, -400f, true, true, true, false, null, 0.23f, false));
            }
        }
        yield return null;
    }
    
    public IEnumerator CheckCampaignIntroGuide()
    {
        
        Quest lastUnlockedQuest = QuestUtils.GetLastUnlockedQuest();
        
        
        // Intros play only on the first quest page while it is also the last unlocked quest,
        // before its first milestone has been attempted and while no dialog is active; which intro
        // plays depends on the campaign id.
        if (lastUnlockedQuest.QuestIndex == 0 &&
            Quest.QuestIndex == 0 &&
            !QuestUtils.HasAttemptedMilestone(GetPOI(0).Milestone) &&
            !BaseDialog.IsActive)
        {
            if (!SeenMainIntro && QuestController.CurrentCampaign.Id == "main")
            {
                SeenMainIntro = true;
                Analytics.TrackCampaignIntroView("main", 1);
                yield return StartCoroutine(
                    DialogManager.Instance.ShowBasicDialog("[#000000]Greetings, Hatchling!\n\nYou must get to the Academy quickly!", string.Empty, false, 0, true, true, true, false, null, 0.23f, true));
            }
            else if (!SeenZomblinIntroInSession && QuestController.CurrentCampaign.Id == "halloween")
            {
                SeenZomblinIntroInSession = true;
                // For the halloween and aqua intros, dialogs stay locked during each short pause
                // and are then unlocked so the next dialog can open.
                DialogManager.Lock();
                yield return new WaitForSeconds(0.75f);
                DialogManager.Unlock();

                // The page can be deactivated during the wait, and the sequence stops there rather
                // than showing dialogs over a hidden map.
                if (!gameObject.activeSelf) yield break;
                Analytics.TrackCampaignIntroView("halloween", 1);
                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]Imagine if a Wobblin was once alive. Then wasn't alive. Then was brought back to life. They'd be pretty angry, right? That's a [#FF0000]Zomblin[#000000].", string.Empty, false, 400, true, true, true, false, null, 0.23f, true));
                
                DialogManager.Lock();
                yield return new WaitForSeconds(0.1f);
                DialogManager.Unlock();
                if (!gameObject.activeSelf) yield break;
                Analytics.TrackCampaignIntroView("halloween", 2);
                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]OH! If the Zomblins are back, that could mean a legendary student of the Academy, [#FF0000]Rattle[#000000], is still out there somewhere.", string.Empty, false, 400, true, true, true, false, null, 0.23f, true));

                DialogManager.Lock();
                yield return new WaitForSeconds(0.1f);
                DialogManager.Unlock();

                if (!gameObject.activeSelf) yield break;
                Analytics.TrackCampaignIntroView("halloween", 3);

                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]Hatchling, you must make haste to see if you can save him! It is upon us... THE [#FF0000]RISE OF THE ZOMBLINS[#000000].", string.Empty, false, 400, true, true, true, false, null, 0.23f, true));
            }
            else if (!SeenAquaIntroInSession && QuestController.CurrentCampaign.Id == "aqua")
            {
                SeenAquaIntroInSession = true;
                DialogManager.Lock();
                yield return new WaitForSeconds(0.75f);
                DialogManager.Unlock();
                if (!gameObject.activeSelf) yield break;
                Analytics.TrackCampaignIntroView("aqua", 1);
                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]Welcome to the wonderful underwater world of [#FF0000]Catlantis[#000000]. It sure is something to behold. A true marvel of the ocean.", string.Empty, false, 400, true, true, true, false, null, 0.23f, true));
                
                DialogManager.Lock();
                yield return new WaitForSeconds(0.1f);
                DialogManager.Unlock();
                if (!gameObject.activeSelf) yield break;
                Analytics.TrackCampaignIntroView("aqua", 2);
                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]Unfortunately, we're blocked by... [#FF0000]GARGLINS[#000000]. Er,  Aquobblins. Water wobblins? They're trying to awaken the Leviafish.", string.Empty, false, 400, true, true, true, false, null, 0.23f, true));
                
                DialogManager.Lock();
                yield return new WaitForSeconds(0.1f);
                DialogManager.Unlock();
                if (!gameObject.activeSelf) yield break;
                Analytics.TrackCampaignIntroView("aqua", 3);
                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]And, young one, we don't want that to happen. Stop them, and admire the [#FF0000]TREASURES OF CATLANTIS[#000000].", string.Empty, false, 400, true, true, true, false, null, 0.23f, true));
            }
        }

        // A separate one-time welcome for the main campaign's second quest, using the same
        // not-attempted and no-dialog conditions as the intros above.
        if (lastUnlockedQuest.QuestIndex == 1 &&
            Quest.QuestIndex == 1 &&
            !QuestUtils.HasAttemptedMilestone(GetPOI(0).Milestone) &&
            !BaseDialog.IsActive &&
            !SeenWelcomeToAcademy &&
            QuestController.CurrentCampaign.Id == "main")
        {
            SeenWelcomeToAcademy = true;
            yield return StartCoroutine(
                DialogManager.Instance.ShowBasicDialog("[#000000]You made it... but your journey is just beginning.\n\nWelcome to Dragon Academy!", string.Empty, false, -400, true, true, true, false, null, 0.23f, true));
        }
    }

    public IEnumerator CheckWobblinIntroGuide()
    {
        Milestone lastActiveMilestone = QuestUtils.GetLastActiveMilestone();
        // Runs only on the wobblin intro quest while its first milestone is the active one and is
        // not completed, and only when the wobblin, progress group and first marker all exist.
        if (lastActiveMilestone.MilestoneIndex == 0 &&
            Quest.QuestIndex == QuestController.WOBBLIN_INTRO_QUEST_INDEX &&
            _woblin != null && ProgressGroup != null && GetPOI(0) != null &&
            !QuestUtils.HasCompletedMilestone(GetPOI(0).Milestone) && !BaseDialog.IsActive)
        {
            GameObject progressGroup = ProgressGroup.gameObject;
            
            if (progressGroup != null)
            {
                Vector3 originalStarsScale = progressGroup.transform.localScale;
                Vector3 originalStarsPos = progressGroup.transform.localPosition;

                // Before anything is shown, the stars are shrunk to 0.4 and placed 66 units above
                // the wobblin in world space, and the wobblin is lifted 450 local units so it can
                // drop into place.
                progressGroup.transform.localScale = new Vector3(0.4f, 0.4f, 1);

                //hide wobblin and stars
                _woblin.SetActive(false);
                progressGroup.SetActive(false);

                // The landing height is taken before the lift, so the drop below ends at the
                // wobblin's normal spot.
                Vector3 originalWobblinPosition = _woblin.transform.localPosition;

                progressGroup.transform.position = new Vector3(_woblin.transform.position.x, _woblin.transform.position.y + 66, 1);
                _woblin.transform.localPosition += new Vector3(0, 450, 0);
                yield return new WaitForSeconds(2f);

                DialogManager.Unlock();
                _woblin.SetActive(true);
                // After a 1-second delay, the wobblin falls back over 0.85 s with an accelerating
                // ease, and OnWobblinLanded is called on this object for the bounce.
                StartCoroutine(iTween.MoveTo(_woblin, iTween.Hash(
                                "y", originalWobblinPosition.y, 
                                "islocal", true, 
                                "delay", 1f, 
                                "time", .85f,
                                "onCompleteTarget", gameObject,
                                "oncomplete", "OnWobblinLanded",
                                "easetype", iTween.EaseType.easeInExpo)));
                yield return new WaitForSeconds(2f);

                PlayWobblinNoise();

                DialogManager.Unlock();
                // The stars reappear small above the wobblin, and after the dialog they grow and
                // move back to their saved scale and local position over 1.7 s.
                progressGroup.SetActive(true);

                Analytics.TrackMapGuideView("wobblin_intro");
                yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]Look out, it's a [#FF0000]Wobblin[#000000]!\nEarn stars to stop him with a [#FF0000]Goo-hold[#000000]!", string.Empty, true, -200, true, true, true, false, null, 0.23f, false));
                EnableWobblinButton();
                // Episodes are unlocked only after the intro dialog has been dismissed.
                QuestEvent.FireEvent<QuestEvent>(new QuestEvent(QuestEventType.UNLOCK_EPISODES, null, null, null));

                StartCoroutine(iTween.ScaleTo(progressGroup, iTween.Hash(
                                "scale", originalStarsScale,
                                "islocal", true, 
                                "delay", 0f, 
                                "time", 1.7f,
                                "easetype", iTween.EaseType.spring)));

                StartCoroutine(iTween.MoveTo(progressGroup, iTween.Hash(
                    "y", originalStarsPos.y, 
                    "x", originalStarsPos.x,
                    "islocal", true, 
                    "delay", 0f, 
                    "time", 1.7f,
                    "easetype", iTween.EaseType.easeOutExpo)));
            }
        }
        else if (_wobblinButton != null)
        {
            EnableWobblinButton();
        }
        yield return null;
    }

    private void EnableWobblinButton()
    {
        if (_wobblinButton != null)
        {
            // Replaces the button's input handler, so calling this more than once still leaves a
            // single handler.
            _wobblinButton.GetComponent<UIButton>().SetInputDelegate(OnWobblinPressed);
        }
    }

    private void OnWobblinPressed(ref POINTER_INFO ptr)
    {
        // Only taps react. The noise is delayed 0.8 s by method name to line up with the staff-tap
        // animation, so PlayWobblinNoise must keep its name.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            _woblin.GetComponent<VirtualAnimatedFamiliar>().AnimatedFamiliar.PlayAnimation("idle_stafftap");
            Invoke("PlayWobblinNoise", .8f);

            // Map swipes are blocked and unblocked within this same call, around the start of the
            // dialog coroutine.
            SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.MAPS, true);
            string wobblinName = string.Empty;
            // The creature name depends on the campaign id, and unknown ids fall back to
            // "Wobblin"; CheckWobblinGooGuide uses the same mapping.
            switch (QuestController.CurrentCampaign.Id)
            {
                case "main":
                    wobblinName = "Wobblin";
                    break;
                case "halloween":
                    wobblinName = "Zomblin";
                    break;
                case "aqua":
                    wobblinName = "Garglin";
                    break;
                default:
                    wobblinName = "Wobblin";
                    break;
            }
            StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]As you earn more stars, a [#FF0000]Goo-hold[#000000] grows around the [#FF0000]" + wobblinName + "[#000000].", string.Empty, true, -200, true, true, true, false, null, 0.23f, false));
            SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.MAPS, false);
        }
    }

    private void PlayWobblinNoise()
    {
        GlobalAudio.Play("Wobblin_Noise");
    }

    private void OnWobblinLanded()
    {
        // The landed position is saved, the wobblin is raised 15 units, and it then springs back
        // to the saved height over 0.3 s for a small bounce.
        Vector3 wobblinPos = _woblin.transform.localPosition;

        _woblin.transform.localPosition -= new Vector3(0f, -15, 0);
        StartCoroutine(iTween.MoveTo(_woblin, iTween.Hash("y", wobblinPos.y, "islocal", true, "time", .3f, "easetype", iTween.EaseType.easeOutElastic)));
    }

    public IEnumerator CheckWobblinGooGuide()
    {
        // Shown once across sessions, only on the goo-hold intro quest and only when the stored
        // progress is full (1 or more). ProgressGroup must already be set by Load, but it is read
        // only after the first two tests pass.
        if (!LocalStorage.Instance.HasKey(SEEN_WOBBLIN_GOO_GUIDE) && Quest.QuestIndex == QuestController.GOOHOLD_INTRO_QUEST_INDEX
            && ProgressGroup.GetProgress() >= 1f)
        {
            // The key is stored before the dialog, so the guide will not repeat even if it is
            // interrupted.
            LocalStorage.Instance.StoreInt(SEEN_WOBBLIN_GOO_GUIDE, 1);
            DialogManager.Unlock();
            string wobblinName = string.Empty;
            switch (QuestController.CurrentCampaign.Id)
            {
                case "main":
                    wobblinName = "Wobblin";
                    break;
                case "halloween":
                    wobblinName = "Zomblin";
                    break;
                case "aqua":
                    wobblinName = "Garglin";
                    break;
                default:
                    wobblinName = "Wobblin";
                    break;
            }
            Analytics.TrackMapGuideView("wobblin_goo_intro");
            yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog("[#000000]Look! As you earn more stars, the [#FF0000]Goo-hold[#000000] grows around the [#FF0000]" + wobblinName + "[#000000].", string.Empty, true, -200, true, true, true, false, null, 0.23f, false));
            _woblin.GetComponent<VirtualAnimatedFamiliar>().AnimatedFamiliar.PlayAnimation("idle_stafftap");
            Invoke("PlayWobblinNoise", .8f);
        }
        yield return null;
    }

}
