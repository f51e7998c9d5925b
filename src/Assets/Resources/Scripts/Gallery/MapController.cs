/*
 * Runs a sideways-scrolling gallery of quest maps for the current campaign, built on ItemGallery.
 * LoadInitial picks a start quest index, LoadForIndex fills in one map or up to three neighbours
 * plus the campaign's MapWinQuest map, and RetrieveMapCo downloads, creates and appends or
 * prepends each map. When a map gains focus, MapLoaded waits for the first texture, places the
 * shared player marker, plays star effects from the last game if it was on this map, then runs
 * ResolveMapState. ResolveMapState opens quest gates, moves the marker or the map onward, may show
 * a follow-up dialog and saves the account. Quest events, zone unlocks and inbox closes route back
 * into ResolveMapState, and orientation changes reload the current index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapController : ItemGallery<QuestScrollItem>
{
    /// <summary>
    /// Quest index of the focused map: LoadNext and LoadPrevious load relative to it, HasNext,
    /// HasPrevious and MoveNext read it, and LoadForIndex sets it once loading ends.
    /// </summary>
    private int _currentMapQuestIndex;
    private bool _doQuestTransition;
    /// <summary>
    /// Set by AdvanceMapQuest when the focused map is the campaign's last quest; once set, later
    /// AdvanceMapQuest calls return at once.
    /// </summary>
    private bool _seenEndOfGameMessage;
    /// <summary>
    /// True for WEB_SWIPE_NAV_PAUSE seconds after a web arrow press; presses inside that window are
    /// dropped, so one click moves one map.
    /// </summary>
    private bool _pausedAfterWebClick;
    /// <summary>
    /// True until the first focused map's background has a texture; MapLoaded then clears it,
    /// disposes the scene transition and reports the app as ready.
    /// </summary>
    private bool _firstLoad;

    public const float UNLOCK_PAN_DURATION = 2.0f;
    public const float DIPLOMA_SUNBURST_SCALE = 0.4f;

    private const float WEB_SWIPE_NAV_PAUSE = 0.5f;

    public GameObject MapTitlePrefab;
    public GameObject DownlaodMapPrefab;
    public GameObject PlayerMarkerPrefab;

    /// <summary>
    /// One player marker shared by all maps, created in LoadInitial and moved between map POIs and
    /// the left and right anchors as focus changes.
    /// </summary>
    public QuestPlayerMarker Marker;

    public GameObject LeftParentAnchor;
    /// <summary>
    /// Off-map parking spots: the marker sits at LeftAnchor pointing left while a later map than
    /// the last unlocked quest is viewed, and at RightAnchor pointing right while an earlier one is
    /// viewed.
    /// </summary>
    public Transform LeftAnchor;
    public Transform RightAnchor;
    public Transform EpisodesAnchor;

    public UIButton WebBuildLeftButton;
    public UIButton WebBuildRightButton;
    public GameObject WebBuildRightArrow;
    public GameObject WebBuildLeftArrow;
    /// <summary>
    /// Track whether each hover arrow is shown, so repeated MOVE events don't restart its pulse
    /// setup.
    /// </summary>
    bool _showingLeftArrow = false;
    bool _showingRightArrow = false;

    // this gets set when we fall back to indexes that aren't "current" due to maps not being
    // downloaded on account creation, in which case we should show a big quest marker that moves in once the quest
    // has loaded.
    bool _initialLoadRolledBack = false;

    /// <summary>
    /// Passed to MapTitle.Show on each focus change; AdvanceMapQuest sets it true only when it
    /// unlocks the next quest itself.
    /// </summary>
    private bool _isMapNewlyUnlocked = false;
    private GameObject _mapTitleInstance;

    public float MilestoneAdvanceTime = 2.0f;

    public override void Start()
    {
        // Set before base.Start runs so that the first map to finish loading takes the first-load
        // path in MapLoaded.
        _firstLoad = true;
        base.Start();
    }

    /// <summary>
    /// Shows a pulsing right arrow while the pointer moves over the right nav area and a next map
    /// exists, and hides it on release; the flag limits setup to the first MOVE.
    /// </summary>
    private void OnWebBuildRightNav(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
        {
            if (HasNext() && _showingRightArrow != true)
            {
                _showingRightArrow = true;

                this.WebBuildRightArrow.SetActive(true);

                this.WebBuildRightArrow.GetComponent<PulseAnimator>().End();
                PulseAnimator pulse = this.WebBuildRightArrow.GetComponent<PulseAnimator>();
                pulse.InitPulse(new Vector3(0.5f, 0.5f, 1.0f));
            }
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            if (_showingRightArrow == true)
            {
                _showingRightArrow = false;

                this.WebBuildRightArrow.GetComponent<PulseAnimator>().End();
                this.WebBuildRightArrow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Mirror of OnWebBuildRightNav for the left arrow, gated on HasPrevious instead.
    /// </summary>
    private void OnWebBuildLeftNav(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
        {
            if (HasPrevious() && _showingLeftArrow != true)
            {
                _showingLeftArrow = true;

                this.WebBuildLeftArrow.SetActive(true);

                this.WebBuildLeftArrow.GetComponent<PulseAnimator>().End();
                PulseAnimator pulse = this.WebBuildLeftArrow.GetComponent<PulseAnimator>();
                pulse.InitPulse(new Vector3(0.5f, 0.5f, 1.0f));
            }
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            if (_showingLeftArrow == true)
            {
                _showingLeftArrow = false;

                this.WebBuildLeftArrow.GetComponent<PulseAnimator>().End();
                this.WebBuildLeftArrow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Debounced by _pausedAfterWebClick: a second click 0.2 s after the first is ignored, one at
    /// 0.6 s moves again.
    /// </summary>
    public void OnWebBuildLeftPressed()
    {
        if (_pausedAfterWebClick)
        {
            return;
        }

        _pausedAfterWebClick = true;
        // Invoke finds the method by its name string, so renaming UnpauseAfterWebClick would leave
        // both buttons blocked.
        Invoke("UnpauseAfterWebClick", WEB_SWIPE_NAV_PAUSE);
        MovePrevious();
    }

    /// <summary>
    /// Same debounce as OnWebBuildLeftPressed; the parameterless MoveNext still refuses to move
    /// onto a map whose quest is locked.
    /// </summary>
    public void OnWebBuildRightPressed()
    {
        if (_pausedAfterWebClick)
        {
            return;
        }

        _pausedAfterWebClick = true;
        Invoke("UnpauseAfterWebClick", WEB_SWIPE_NAV_PAUSE);
        MoveNext();
    }

    private void UnpauseAfterWebClick()
    {
        _pausedAfterWebClick = false;
    }

    /// <summary>
    /// Each subscription here is matched by an unsubscribe in OnDisable, so a disabled gallery
    /// stops reacting to quest, purchase, orientation and inbox events.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        QuestEvent.OnQuestEvent += OnQuestEvent;
        ProductPurchaser.OnUnlockZone += OnUnlockZone;
        OrientationMonitor.OrientationChanged += OnOrientationChanged;
        QuestController.InboxClosed += OnInboxClosed;
    }

    public override void OnDisable()
    {
        QuestEvent.OnQuestEvent -= OnQuestEvent;
        ProductPurchaser.OnUnlockZone -= OnUnlockZone;
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
        QuestController.InboxClosed -= OnInboxClosed;
    }

    /// <summary>
    /// Screen shape decides whether ShouldLoadThree asks for neighbours, so the current index is
    /// loaded again.
    /// </summary>
    private void OnOrientationChanged(ScreenOrientation orientation)
    {
        StartCoroutine(LoadIndex(_currentMapQuestIndex));
    }

    /// <summary>
    /// Applies global quest events to the focused map; event types not listed here are ignored.
    /// </summary>
    private void OnQuestEvent(QuestEvent e)
    {
        switch (e.Type)
        {
            case QuestEventType.RETURN_TO_MARKER:
                // Scrolls to the player's current quest index from the account's campaign history.
                MoveToIndex(Account.Instance.PrivateData.CampaignHistory.CurrentQuestIndex);
                break;
            case QuestEventType.SHOW_UNLOCK:
                // Assumes a QuestScrollMap is in focus when this event arrives.
                QuestScrollMap qsm = _currentItem as QuestScrollMap;
                int currentQuestMapIndex = qsm.Quest.QuestIndex;
                Quest unlockedQuest = e.Quest;
                Quest lastUnlocked = QuestUtils.GetLastUnlockedQuest();

                // Only quests up to the last unlocked one are followed, and the gallery steps one
                // map toward it, e.g. unlocked quest 3 while viewing map 5 moves previous once.
                if (unlockedQuest.QuestIndex <= lastUnlocked.QuestIndex)
                {
                    /* Make sure the currently loaded map is the one we want to unlock */
                    if (unlockedQuest.QuestIndex < currentQuestMapIndex)
                    {
                        // delay transitions since othw marker doesn't fly all the way to the left.
                        Invoke("MovePrevious", 0.2f);
                    }

                    if (unlockedQuest.QuestIndex > currentQuestMapIndex)
                    {
                        Invoke("MoveNext", 0.2f);
                    }

                }
                break;
            case QuestEventType.SHOW_STARS_LEFT:
                QuestScrollMap qsmd = _currentItem as QuestScrollMap;
                qsmd.ShowStarsLeft();
                break;
            case QuestEventType.CHECK_IF_GATE_OPEN:
                QuestScrollMap qsmgate = _currentItem as QuestScrollMap;
                // Re-evaluates gates and marker position for the focused map.
                StartCoroutine(ResolveMapState(qsmgate));
                break;
        }
    }

    /// <summary>
    /// Stops at the last quest or before a map whose quest is still locked; otherwise the base
    /// gallery moves on.
    /// </summary>
    public override void MoveNext()
    {
        Quest mapQuest = QuestUtils.GetQuest(_currentMapQuestIndex);
        // if we're viewing the last quest in the game, don't move the map next
        if (mapQuest.IsLastQuest)
        {
            return;
        }

        QuestHistory nextMapsQuestHistory = QuestUtils.GetQuestHistory(mapQuest.NextQuest);

        if (!nextMapsQuestHistory.IsUnlocked)
        {
            return;
        }

        base.MoveNext();
    }

    /// <summary>
    /// Timed moves fire MOVE_MAP before the base gallery pans; this overload doesn't repeat the
    /// last-quest and unlock checks of MoveNext().
    /// </summary>
    public override void MoveNext(float time)
    {
        QuestEvent.FireEvent(new QuestEvent(QuestEventType.MOVE_MAP));
        base.MoveNext(time);
    }

    public override void MovePrevious(float time)
    {
        QuestEvent.FireEvent(new QuestEvent(QuestEventType.MOVE_MAP));
        base.MovePrevious(time);
    }

    public override void MoveToIndex(int index, float time)
    {
        QuestEvent.FireEvent(new QuestEvent(QuestEventType.MOVE_MAP));
        base.MoveToIndex(index, time);
    }

    /// <summary>
    /// For each newly focused map, starts MapLoaded and floats a title below it; the title reads as
    /// newly unlocked only if AdvanceMapQuest just unlocked this quest.
    /// </summary>
    protected override void OnFocusChanged(QuestScrollItem item)
    {
        QuestScrollMap questMap = item as QuestScrollMap;
        if (questMap == null)
        {
            return;
        }

        StartCoroutine(MapLoaded(questMap));

        MapTitle mapTitle = ObjUtils.Instantiate<MapTitle>(MapTitlePrefab, questMap.transform);
        mapTitle.transform.localPosition = new Vector3(0.0f, -370.0f, -400.0f);
        mapTitle.Show(questMap.Quest.HumanId, _isMapNewlyUnlocked);
        _mapTitleInstance = mapTitle.gameObject;
    }

    /// <summary>
    /// Hands a map's pooled objects back when the gallery is about to drop it; other item types are
    /// left alone.
    /// </summary>
    protected override void WillDestroyItem(QuestScrollItem item)
    {
        QuestScrollMap questMap = item as QuestScrollMap;
        if (questMap == null)
        {
            return;
        }

        questMap.ReturnObjectsToPool();
    }

    /// <summary>
    /// After the inbox closes, the focused map's state is resolved again, if a map is in focus.
    /// </summary>
    void OnInboxClosed()
    {
        QuestScrollMap qsm = _currentItem as QuestScrollMap;

        if (qsm == null)
        {
            return;
        }

        StartCoroutine(ResolveMapState(qsm));
    }

    /// <summary>
    /// A zone unlock from a purchase re-runs ResolveMapState the same way.
    /// </summary>
    private void OnUnlockZone()
    {
        QuestScrollMap qsm = _currentItem as QuestScrollMap;

        if (qsm == null)
        {
            return;
        }

        StartCoroutine(ResolveMapState(qsm));
    }

    /// <summary>
    /// Shows a completion dialog for the finished campaign: the main campaign gets a fixed message,
    /// others are tracked in analytics and named in the text. Any open dialog is disposed first so
    /// the new one doesn't stack on it.
    /// </summary>
    private IEnumerator HandleCampaignCompletion(Campaign campaign)
    {
        string msg = null;

        if (campaign.Id == "main")
        {
            msg = "[#000000]Congratulations! You've completed the campaign! New quests coming soon!";
        }
        else
        {
            Analytics.TrackCompleteCampaign(campaign.Id);
            msg = "[#000000]Congratulations on completing [#FF0000]" + campaign.HumanId + "[#000000]!";
        }

        if (UIScript.CurrentDialog != null)
        {
            UIScript.CurrentDialog.Dispose();
            UIScript.CurrentDialog = null;
        }
        yield return StartCoroutine(DialogManager.Instance.ShowBasicDialog(msg));
    }

    /// <summary>
    /// Settles the focused map: if its gate is locked but its requirements are now met, the gate
    /// opens and the campaign completes or the next map is unlocked; if it stays locked, the marker
    /// moves to the quest end or the last active milestone. Map swipes stay blocked for the whole
    /// routine.
    /// </summary>
    private IEnumerator ResolveMapState(QuestScrollMap map)
    {
        SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.MAPS, true);
        Quest quest = map.Quest;
        QuestHistory questHistory = QuestUtils.GetQuestHistory(quest);
        POI advanceTo = null;
        // Open gates skip straight to the dialog checks below.
        if (questHistory.GateState == QuestGateState.LOCKED)
        {
            QuestGateState newGateState = QuestUtils.CheckQuestGateRequirements(quest);
            if (newGateState != QuestGateState.LOCKED)
            {
                QuestUtils.UnlockQuestGate(quest, newGateState);

                if (quest.IsLastQuest)
                {
                    // finished all quests
                    yield return StartCoroutine(HandleCampaignCompletion(quest.Campaign));

                }
                else
                {
                    // move to the next quest and complete the current one
                    ShowShiningDiploma();

                    yield return StartCoroutine(AdvanceMapQuest(quest));
                }
            }
            else
            {
                // move to last active milestone in this quest
                if (questHistory.AreAllMilestonesCompleted && quest.HasQuestEndMilestone)
                {
                    // With every milestone done, the marker goes to the quest-end POI instead of a
                    // milestone.
                    advanceTo = map.QuestEnd;
                }
                else
                {
                    advanceTo = map.GetPOI(QuestUtils.GetLastActiveMilestone(quest));
                }

                yield return StartCoroutine(AdvanceMarker(advanceTo));
            }
        }


        MilestoneResult campaignUnlockMilestoneResult = QuestUtils.GetMilestoneResultByCampaignLevelNumber("main", QuestController.CAMPAIGNS_UNLOCK_LEVEL);

        // At most one follow-up dialog, and only when none is open: the message of the day needs
        // the main campaign's unlock-level milestone completed, an app state other than INSTALLED
        // and a message waiting; otherwise the give-lives dialog, if it may show.
        if (!BaseDialog.IsActive &&
            campaignUnlockMilestoneResult.IsCompleted &&
            DragonAcademyController.AppState != DragonAcademyController.AppUpdateState.INSTALLED &&
            MOTDManager.Instance.HasMOTD)
        {
            StartCoroutine(MOTDManager.Instance.DisplayMOTD());
        }
        else if (!BaseDialog.IsActive &&
            GiveLivesDialog.CanShow())
        {
            StartCoroutine(DialogManager.Instance.ShowGiveLivesDialog());
        }

        // Only a visible marker bounces; SetInitialMarkerPosition is what activates it.
        if (Marker.gameObject.activeSelf)
        {
            Marker.Bounce();
        }

        // Save is started, not awaited, so swipes unblock without waiting for it.
        StartCoroutine(AccountManager.Instance.Save());
        SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.MAPS, false);
    }

    /// <summary>
    /// Runs once per focus change: on first load it waits for the background texture before
    /// dismissing the scene transition; after a rolled-back initial load it fires RETURN_TO_MARKER
    /// and stops; otherwise it places the marker, replays the last game's stars when that game was
    /// on this map, resolves gates, and clears LastGame.
    /// </summary>
    private IEnumerator MapLoaded(QuestScrollMap map)
    {
        SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.MAPS, true);
        if (_firstLoad)
        {
            // wait for quad to have texture
            MeshRenderer mr = map.Background.gameObject.GetComponent<MeshRenderer>();
            if (mr != null)
            {
                // Polls once per frame until the material has a main texture; a null material ends
                // the wait at once.
                while (mr.sharedMaterial != null && mr.sharedMaterial.mainTexture == null)
                {
                    yield return null;
                }
            }
            _firstLoad = false;
            SceneTransition.Dispose();

            Analytics.TrackAppReady();
        }

        // LoadInitial backed off to an earlier cached map, so the view now scrolls toward the
        // player's real current quest.
        if (_initialLoadRolledBack)
        {
            _initialLoadRolledBack = false;
            // if we just rolledback then fire a return to marker event.
            QuestEvent e = new QuestEvent(QuestEventType.RETURN_TO_MARKER);
            OnQuestEvent(e);
            yield break;
        }

        Analytics.TrackQuestView(map.Quest);

        SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.MAPS, false);

        QuestController.LastGameResults lastGame = QuestController.LastGame;

        if (map.Quest != null)
        {
            if (map.QuestEnd != null)
            {
                // Gives the quest-end POI a reference back to this controller.
                map.QuestEnd.SetMap(this);
            }

            yield return StartCoroutine(SetInitialMarkerPosition(map));
            // Star effects replay only on the map of the quest just played.
            if (lastGame != null && lastGame.QuestIndex == map.Quest.QuestIndex)
            {
                yield return StartCoroutine(ShowLastGameEffects(map));
            }
            yield return StartCoroutine(ResolveMapState(map));
        }

        // Cleared afterward so later focus changes don't replay the same results.
        QuestController.LastGame = null;

    }

    private void ShowShiningDiploma()
    {
        QuestScrollMap map = _currentItem as QuestScrollMap;
        if (map.QuestEnd != null)
        {
            map.QuestEnd.ShowShiningDiploma(DIPLOMA_SUNBURST_SCALE, Color.white);
        }
    }

    /// <summary>
    /// Places the marker for the newly focused map against the last unlocked quest: on that quest's
    /// map it goes to the active milestone, the milestone just won or the quest end; on a later map
    /// it parks at LeftAnchor and on an earlier one at RightAnchor. The dialog lock is held while
    /// it pops in.
    /// </summary>
    private IEnumerator SetInitialMarkerPosition(QuestScrollMap map)
    {
        // A marker already attaching is left to finish its own move.
        if (Marker.IsAttaching)
        {
            yield break;
        }

        DialogManager.Lock();
        Marker.gameObject.SetActive(true);
        bool shouldPop = true;

        var mapQuest = map.Quest;
        var currentQuest = QuestUtils.GetLastUnlockedQuest();
        QuestHistory currentQuestHistory = QuestUtils.GetQuestHistory(currentQuest);

        var currentMilestone = QuestUtils.GetLastActiveMilestone(currentQuest);

        if (mapQuest == currentQuest)
        {
            POI poi = map.GetPOI(currentMilestone.MilestoneIndex);

            // A new victory takes priority over the quest-end case, so the marker appears where
            // the star was just earned.
            if (QuestController.LastGame != null && QuestController.LastGame.IsNewVictory())
            {
                // player is coming off of victory of a new star, pop to the milestone that was just beaten
                poi = map.GetPOI(QuestController.LastGame.MilestoneIndex);
            }
            else
            {
                if (
                    currentQuestHistory.AreAllMilestonesCompleted &&
                    currentQuest.HasQuestEndMilestone)
                {
                    poi = map.QuestEnd;
                }

            }

            Marker.AttachTo(poi);
        }
        else if (mapQuest.QuestIndex > currentQuest.QuestIndex)
        {
            // Already parked on this side, e.g. swiping from map 5 to 6 while quest 3 is the last
            // unlocked, so it stays put without popping.
            if (Marker.transform.parent == LeftAnchor)
            {
                shouldPop = false;
            }
            else
            {
                Marker.AttachTo(LeftAnchor, QuestPlayerMarker.PointerDirection.Left);
            }
        }
        else if (mapQuest.QuestIndex < currentQuest.QuestIndex)
        {

            if (Marker.transform.parent == RightAnchor)
            {
                shouldPop = false;
            }
            else
            {
                Marker.AttachTo(RightAnchor, QuestPlayerMarker.PointerDirection.Right);
            }

        }

        if (shouldPop)
        {
            yield return StartCoroutine(Marker.Pop());
        }

        DialogManager.Unlock();
    }

    /// <summary>
    /// Moves on after a gate opens: unlocks the next quest if needed, shows the diploma, sends the
    /// marker to that quest's last active milestone while panning over in UNLOCK_PAN_DURATION
    /// seconds, then plays the gate sound.
    /// </summary>
    private IEnumerator AdvanceMapQuest(Quest currentQuest)
    {
        DialogManager.Lock();
        if (_seenEndOfGameMessage)
        {
            DialogManager.Unlock();
            yield break;
        }

        //Move to next map in order
        if (!_seenEndOfGameMessage && _currentMapQuestIndex == QuestUtils.GetLastQuest().QuestIndex)
        {
            // Viewing the final quest sets the flag, so later calls stop at the check above.
            _seenEndOfGameMessage = true;
        }

        yield return new WaitForSeconds(0.5f);

        Quest nextQuest = currentQuest.NextQuest;
        QuestHistory nextQuestHistory = QuestUtils.GetQuestHistory(nextQuest);

        // The next title reads as newly unlocked only when the unlock happens here.
        if (nextQuestHistory.IsUnlocked)
        {
            _isMapNewlyUnlocked = false;
        }
        else
        {
            nextQuestHistory.Unlock();
            _isMapNewlyUnlocked = true;
        }

        ShowShiningDiploma();

        DialogManager.Unlock();

        yield return new WaitForSeconds(DIPLOMA_SUNBURST_SCALE);

        // Not awaited: the marker's move runs alongside the pan started by MoveNext below.
        FindMilestoneAndAdvance(nextQuest);

        MoveNext(UNLOCK_PAN_DURATION);

        yield return new WaitForSeconds(DIPLOMA_SUNBURST_SCALE);

        GlobalAudio.Play("Gate_Open");

    }

    /// <summary>
    /// Searches every MilestonePOI in the scene for the quest's last active milestone by Id and
    /// moves the marker there without tapping it; with no match, nothing moves.
    /// </summary>
    private void FindMilestoneAndAdvance(Quest quest)
    {
        var lastActMs = QuestUtils.GetLastActiveMilestone(quest);

        foreach (MilestonePOI milestonePOI in FindObjectsOfType(typeof(MilestonePOI)))
        {
            if (milestonePOI.Milestone.Id == lastActMs.Id)
            {
                StartCoroutine(AdvanceMarker(milestonePOI, false));
                break;
            }
        }
    }

    /// <summary>
    /// Moves the marker to poi unless it is already attached there, showing any guide first and
    /// running the POI's unlock animation during the move; with tapPOI the POI is tapped even when
    /// no move was needed. A null poi does nothing.
    /// </summary>
    private IEnumerator AdvanceMarker(POI poi, bool tapPOI = true)
    {
        if (poi != null)
        {
            if (Marker.AttachedTo != poi)
            {
                Marker.StopBouncing();

                yield return StartCoroutine(CheckForPOIGuides());

                // animate unlock via zoom and twinkle
                StartCoroutine(poi.AnimateUnlock());

                yield return StartCoroutine(Marker.MoveAndAttachTo(poi));
            }

            if (tapPOI)
            {
                poi.OnTap();
            }
        }
    }

    /// <summary>
    /// Only the main campaign runs the guide check; the final yield adds one frame in every case.
    /// </summary>
    private IEnumerator CheckForPOIGuides()
    {
        QuestScrollMap map = _currentItem as QuestScrollMap;

        if (QuestController.CurrentCampaign.Id == "main")
        {
            yield return StartCoroutine(map.CheckWobblinGooGuide());
        }

        yield return null;
    }

    /// <summary>
    /// Fills the star bar to earned/total, e.g. 4 of 6 stars gives 0.667, then awards each newly
    /// won star on the played milestone in order, e.g. PreviousStars 1 and CurrentStars 3 plays
    /// stars 1 and 2.
    /// </summary>
    private IEnumerator ShowLastGameEffects(QuestScrollMap map)
    {
        DialogManager.Lock();

        int earned = QuestUtils.GetQuestHistory(map.Quest).StarsEarned;
        int total = map.Quest.StarCount;
        // The float cast keeps partial progress from truncating to 0 in integer division.
        yield return StartCoroutine(map.SetStarProgress((float)earned / total));

        QuestController.LastGameResults lastGame = QuestController.LastGame;
        MilestonePOI poi = map.GetPOI(lastGame.MilestoneIndex);
        if (poi != null)
        {
            for (int i = lastGame.PreviousStars; i < lastGame.CurrentStars; i++)
            {
                yield return StartCoroutine(poi.EarnStar(i));
            }
        }

        DialogManager.Unlock();
    }

    /// <summary>
    /// Every map counts as the same width here; ShouldLoadThree compares the view width against it.
    /// </summary>
    protected override Vector2 GetItemDimensions(QuestScrollItem item)
    {
        return new Vector2(713.5f, 0);
    }

    /// <summary>
    /// True only while the focused index is below the player's current quest, the next index is
    /// inside the campaign and its map is available, e.g. focus 2, current 4, six quests and map 3
    /// present.
    /// </summary>
    protected override bool HasNext()
    {
        return _currentMapQuestIndex < Account.Instance.PrivateData.CampaignHistory.CurrentQuestIndex &&
            (_currentMapQuestIndex + 1) < QuestController.CurrentCampaign.Quests.Length &&
            ExternalMapUtils.Instance.HaveMapForQuest(QuestController.CurrentCampaign.Quests[_currentMapQuestIndex + 1]);
    }

    protected override bool HasPrevious()
    {
        return _currentMapQuestIndex > 0;
    }

    protected override bool HasIndex(int index)
    {
        return index >= 0 && index < QuestController.CurrentCampaign.Quests.Length - 1;
    }

    /// <summary>
    /// Creates the hidden marker, picks a start index from the last game or the account's current
    /// quest, clamps it to at least 0, then steps back one quest at a time while the start map or,
    /// when three are shown, a neighbour isn't cached.
    /// </summary>
    protected override AsyncRoutine<QuestScrollItem> LoadInitial()
    {
        // Instantiated once and anchored in the world instead of once
        Marker = Instantiate<QuestPlayerMarker>(PlayerMarkerPrefab, transform);
        // Parked on the gallery itself until SetInitialMarkerPosition shows it on a map.
        Marker.AttachTo(transform, QuestPlayerMarker.PointerDirection.Down);
        Marker.gameObject.SetActive(false);

        if (QuestController.LastGame != null)
        {
            _currentMapQuestIndex = QuestController.LastGame.QuestIndex;
            // The review prompt only follows a new victory with a current quest index above 0.
            if (QuestController.LastGame.IsNewVictory() && Account.Instance.PrivateData.CampaignHistory.CurrentQuestIndex > 0)
            {
                EtceteraAndroid.askForReview(3, 24, 48, "Rate Dragon Academy", "If you enjoy playing Dragon Academy, would you mind taking a moment to rate it? Thanks for your support!", PlatformUtils.IsAmazonDevice());
            }
        }
        else
        {
            _currentMapQuestIndex = Account.Instance.PrivateData.CampaignHistory.CurrentQuestIndex;

        }

        if (_currentMapQuestIndex < 0)
        {
            _currentMapQuestIndex = 0;
        }

        // check to see if any maps aren't downloaded and fall back to at least
        // one map if not.
        Quest currentMapQuest = QuestController.CurrentCampaign.GetQuest(_currentMapQuestIndex);
        Quest nextQuest = null;
        Quest prevQuest = null;
        if (ShouldLoadThree())
        {
            prevQuest = currentMapQuest.PreviousQuest;
            nextQuest = currentMapQuest.NextQuest;
        }

        // The loop needs a previous quest to step to, so it stops at the first quest and never
        // runs when one map is shown, e.g. start 4 with map 5 uncached moves to 3, then stops if
        // maps 2 to 4 are cached.
        while (prevQuest != null && (!ExternalMapUtils.Instance.IsMapCached(currentMapQuest) ||
            (nextQuest != null && !ExternalMapUtils.Instance.IsMapCached(nextQuest)) ||
            (prevQuest != null && !ExternalMapUtils.Instance.IsMapCached(prevQuest))))
        {
            currentMapQuest = currentMapQuest.PreviousQuest;
            nextQuest = currentMapQuest.NextQuest;
            prevQuest = currentMapQuest.PreviousQuest;
            // Tells MapLoaded to scroll on to the player's quest once the fallback map is shown.
            _initialLoadRolledBack = true;
        }
        _currentMapQuestIndex = currentMapQuest.QuestIndex;
        return new AsyncRoutine<QuestScrollItem>(LoadForIndex(_currentMapQuestIndex));
    }

    protected override AsyncRoutine<QuestScrollItem> LoadNext()
    {
        return new AsyncRoutine<QuestScrollItem>(LoadForIndex(_currentMapQuestIndex + 1));
    }

    protected override AsyncRoutine<QuestScrollItem> LoadPrevious()
    {
        return new AsyncRoutine<QuestScrollItem>(LoadForIndex(_currentMapQuestIndex - 1));
    }

    protected override AsyncRoutine<QuestScrollItem> LoadIndex(int index)
    {
        return new AsyncRoutine<QuestScrollItem>(LoadForIndex(index));
    }

    /// <summary>
    /// Loads the window from low to high around questIndex without reloading what is present:
    /// indexes above the highest loaded are appended upward, then the MapWinQuest map, then indexes
    /// below the lowest loaded are prepended downward so each lands at the front, e.g. maps 3 and 4
    /// loaded, request 2 showing three: window 1 to 3, prepend 2 then 1.
    /// </summary>
    private IEnumerator LoadForIndex(int questIndex)
    {
        bool loadThree = ShouldLoadThree();
        int low = loadThree ? Mathf.Max(questIndex - 1, 0) : questIndex;
        int high = loadThree ? Mathf.Min(questIndex + 1, QuestController.CurrentCampaign.Quests.Length - 1) : questIndex;

        // With nothing loaded these starting values put every window index above highestLoaded, so
        // all are appended and the added list keeps them from also being prepended.
        int lowestLoaded = int.MaxValue;
        int highestLoaded = int.MinValue;

        foreach (var qsi in _loadedItems)
        {
            if (null == qsi.Quest)
            {
                continue;
            }

            int index = qsi.Quest.QuestIndex;
            lowestLoaded = Mathf.Min(lowestLoaded, index);
            highestLoaded = Mathf.Max(highestLoaded, index);
        }

        List<int> added = new List<int>();

        for (int i = low; i <= high; i++)
        {
            if (i > highestLoaded)
            {
                // append all from highest to high.
                yield return StartCoroutine(LoadQuestForIndexIfMissing(i, false));
                added.Add(i);
            }
        }

        yield return StartCoroutine(LoadQuestEnd());

        for (int i = high; i >= low; i--)
        {
            if (i < lowestLoaded && !added.Contains(i))
            {
                // prepend to lowest
                yield return StartCoroutine(LoadQuestForIndexIfMissing(i, true));
            }
        }

        _currentMapQuestIndex = questIndex;
        // The last value yielded is the item for questIndex, or null when its map wasn't loaded.
        yield return FindItemForQuest(QuestUtils.GetQuest(questIndex));
    }

    /// <summary>
    /// True when the orthographic view is wider than one map, e.g. size 384 at aspect 1.5 gives
    /// 1152, larger than 713.5, so neighbours show and load too.
    /// </summary>
    private bool ShouldLoadThree()
    {
        Camera cam = Camera.main;
        float width = cam.orthographicSize * cam.aspect * 2.0f;
        return width > GetItemDimensions(null).x;
    }

    /// <summary>
    /// Skips indexes with no quest and maps already in the gallery.
    /// </summary>
    private IEnumerator LoadQuestForIndexIfMissing(int index, bool prepend)
    {
        Quest q = QuestController.CurrentCampaign.GetQuest(index);
        if (q != null && FindItemForQuest(q) == null)
        {
            AsyncRoutine<QuestScrollItem> load = RetrieveMap(q, prepend);
            yield return StartCoroutine(load);
        }
    }

    private IEnumerator LoadQuestEnd()
    {
        Quest q = QuestController.CurrentCampaign.MapWinQuest;
        if (q != null && FindItemForQuest(q) == null)
        {
            AsyncRoutine<QuestScrollItem> load = RetrieveMap(q, false);
            yield return StartCoroutine(load);
        }
    }

    /// <summary>
    /// Lowest quest index among loaded items, skipping null entries; int.MaxValue if there are
    /// none.
    /// </summary>
    private int GetMinQuestIndex()
    {
        int min = int.MaxValue;
        foreach (var item in _loadedItems)
        {
            if (item == null || item.Quest == null)
            {
                continue;
            }

            int index = item.Quest.QuestIndex;
            if (index < min)
            {
                min = index;
            }
        }
        return min;
    }

    private bool IsQuestIndexLoaded(int index)
    {
        // Indexes Quests directly, so an out-of-range index throws.
        Quest q = QuestController.CurrentCampaign.Quests[index];
        return FindItemForQuest(q) != null;
    }

    /// <summary>
    /// Linear search by reference; null when no loaded item carries q.
    /// </summary>
    private QuestScrollItem FindItemForQuest(Quest q)
    {
        QuestScrollItem qsi = null;
        foreach (var item in _loadedItems)
        {
            if (item.Quest == q)
            {
                qsi = item;
                break;
            }
        }
        return qsi;
    }

    private AsyncRoutine<QuestScrollItem> RetrieveMap(Quest q, bool prepend)
    {
        return new AsyncRoutine<QuestScrollItem>(RetrieveMapCo(q, prepend));
    }

    /// <summary>
    /// Repeats until the map is cached: closes any open dialog, shows a download dialog for at
    /// least two seconds while the texture downloads, and on failure asks whether to retry;
    /// declining clears LastGame and ends with no map added. Once cached, the map prefab is created
    /// under Container, loaded with the quest and joined at the front or end.
    /// </summary>
    private IEnumerator RetrieveMapCo(Quest q, bool prepend)
    {
        while (!ExternalMapUtils.Instance.IsMapCached(q))
        {
            DateTime start = DateTime.Now;
            if (UIScript.CurrentDialog != null)
            {
                UIScript.CurrentDialog.OnClick();
                yield return new WaitForSeconds(0.2f);
            }

            DialogManager.Lock();
            BaseDialog<MapDownloadDialogData, bool> downloadDialog = CreateDownloadDialog();
            StartCoroutine(downloadDialog.ShowModal(new MapDownloadDialogData(true)));
            AsyncRoutine<Texture2D> download = AssetBundles.Instance.GetMapPrefabTexture(q.MapPrefab);
            yield return StartCoroutine(download);
            // Keeps the dialog up for at least 2 s from start, e.g. a 0.5 s download still waits
            // 1.5 s.
            while ((DateTime.Now - start).TotalSeconds < 2)
            {
                yield return null;
            }
            downloadDialog.AnimateOut();
            DialogManager.Unlock();

            if (download.Value == null)
            {
                yield return new WaitForSeconds(0.2f);
                BaseDialog<MapDownloadDialogData, bool> failureDialog = CreateDownloadDialog();
                AsyncRoutine<bool> decision = new AsyncRoutine<bool>(failureDialog.ShowModal(new MapDownloadDialogData(false)));
                yield return StartCoroutine(decision);
                // A false answer from the failure dialog abandons this map.
                if (!decision.Value)
                {
                    QuestController.LastGame = null;
                    yield break;
                }
                yield return new WaitForSeconds(0.2f);
            }
        }

        AsyncRoutine<GameObject> prefabLoad = ExternalMapUtils.Instance.GetMapPrefab(q.MapPrefab);
        yield return StartCoroutine(prefabLoad);
        if (prefabLoad.Value != null)
        {
            QuestScrollItem qsi = Instantiate<QuestScrollItem>(prefabLoad.Value, Container.transform);
            qsi.Controller = this;
            qsi.Load(q);
            // prepend picks the end of the gallery the map joins, matching the order LoadForIndex
            // loads in.
            if (prepend)
            {
                PrependItem(qsi);
            }
            else
            {
                AppendItem(qsi);
            }

            yield return qsi;
        }

    }

    /// <summary>
    /// Places the copy at parent's world position before parenting, so its local position comes out
    /// zero; returns the first T on it or its children.
    /// </summary>
    private T Instantiate<T>(GameObject prefab, Transform parent) where T : Component
    {
        GameObject go = (GameObject)GameObject.Instantiate(prefab);
        go.transform.position = parent.position;
        go.transform.parent = parent;
        return go.GetComponentInChildren<T>();
    }

    /// <summary>
    /// Registers the dialog as UIScript.CurrentDialog so a later RetrieveMapCo pass or
    /// HandleCampaignCompletion can close it.
    /// </summary>
    private BaseDialog<MapDownloadDialogData, bool> CreateDownloadDialog()
    {
        GameObject go = (GameObject)GameObject.Instantiate(DownlaodMapPrefab);
        go.transform.position = new Vector3(0, 0, 0);
        BaseDialog<MapDownloadDialogData, bool> dialog = go.GetComponent<BaseDialog<MapDownloadDialogData, bool>>();
        UIScript.CurrentDialog = dialog;
        return dialog;
    }
}
