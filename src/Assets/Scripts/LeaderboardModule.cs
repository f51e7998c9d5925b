/*
 * Builds a friends leaderboard in a scroll list. Outside the Game scene it ranks Facebook-linked
 * friends and the player by campaign stars. In the Game scene it ranks them by milestone high
 * score and keeps four rows. Init gathers friends, runs one of the two loaders and sets up the
 * send-all-lives button. Each loader ranks records with a static builder, starts one
 * AddLeaderboardSlot coroutine per record and places the invite button and scroll arrows. The
 * _hasItemsToShow flag set by the loaders lets OnOrientationChanged show the module, and only in
 * LandscapeLeft.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using UnityEngine;

public class LeaderboardModule : BaseScript
{
    /// <summary>
    /// Orders records by descending score so that List.Sort puts the highest first; the builders
    /// fill in Rank after sorting.
    /// </summary>
    public class LeaderboardRecord : IComparable
    {
        public LeaderboardRecord(Account account, int score)
        {
            Account = account;
            Score = score;
        }
        
        public Account Account { get; set; }
        public int Score { get; set; }
        public int Rank { get; set; }

        /// <summary>
        /// List.Sort uses this overload, since the class implements only the non-generic
        /// IComparable; any other argument type throws.
        /// </summary>
        public int CompareTo (object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            else if (obj is LeaderboardRecord)
            {
                return CompareTo((LeaderboardRecord)obj);
            }
            else
            {
                throw new ArgumentException("Object is not a LeaderboardRecord");
            }
        }
        
        /// <summary>
        /// A higher score sorts first: this at 30 against 20 returns -1, so this comes first. Equal
        /// scores return 0, and List.Sort is unstable, so the order of tied records is not fixed.
        /// </summary>
        public int CompareTo (LeaderboardRecord record)
        {
            if (record == null)
            {
                return -1;
            }
            if (record == this)
            {
                return 0;
            }
            if (Score < record.Score)
            {
                return 1;
            }
            else if (Score > record.Score)
            {
                return -1;
            }
            else
            {
                return 0;
            }
            
        }
    }

    private const float INVITE_STARTING_Y = 55f;
    private const int SLOT_COUNT = 50;
    private const float SLOT_SPACING = 290f;

    public GameObject TitlePlaque;
    public SpriteText TitleText;
    public UIScrollList List;
    public GameObject LeaderboardRow;
    public GameObject InviteButton;
    public GameObject ScrollArrowTop;
    public GameObject ScrollArrowBottom; 
    public SpriteText CampaignName;
    public GameObject SendAllLives;
    public UIButton SendAllButton;
    public GameObject SendAllUIContainer;

    private static LevelConfig Level;
    private List<Account> _fbFriends;
    private LevelConfig _level;
    private int _itemCap;
    private bool _hidingYourself;
    private bool _playerHasScore;
    private int _playerHighScore;
    /// <summary>
    /// Shared by all AddLeaderboardSlot coroutines of one load, and recreated by each loader before
    /// it adds rows.
    /// </summary>
    private TimeSlicer _listSlicer;
    private bool _hasFadedEdges;
    private GameObject _friendAnchor;
    private GameObject _sendAllAnchor;
    /// <summary>
    /// Item index the arrow buttons last scrolled to; it starts near the player's row in the star
    /// list and at 1 in the milestone list.
    /// </summary>
    private int _currentTopScrollIndex;
    /// <summary>
    /// The player's zero-based rank in the star list; the star builder always adds the player, so a
    /// load always sets it.
    /// </summary>
    private int _playerSlot;
    private bool _hasItemsToShow;

    public void Awake()
    {
        // Awake runs before Init can set _hasItemsToShow, so this call hides the module, the
        // send-all button and the invite button.
        OnOrientationChanged(OrientationMonitor.Current);
    }

    public void OnEnable()
    {
        OrientationMonitor.OrientationChanged += OnOrientationChanged;
    }
    
    public void OnDisable()
    {
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
    }

    public bool HasItemsToShow()
    {
        return _hasItemsToShow;
    }

    private void OnOrientationChanged(ScreenOrientation orientation)
    {
        if (HasItemsToShow())
        {
            // Only landscape-left shows the module; any other orientation hides it.
            bool show = orientation == ScreenOrientation.LandscapeLeft;
            gameObject.SetActive(show);
            
            // Move it out of the way if this is the campaign map
            if (Application.loadedLevelName != "Game")
            {
                // Outside the Game scene the module also moves off-screen to x -1000 when hidden,
                // and back to x 145 when shown.
                gameObject.transform.localPosition = new Vector3(
                    show ? 145 : -1000,
                    gameObject.transform.localPosition.y,
                    gameObject.transform.localPosition.z);
                return;
            }
        }
        else
        {
            // These buttons may have been reparented under other anchors, so they are hidden
            // separately from this object.
            gameObject.SetActive(false);
            SendAllLives.SetActive(false);
            InviteButton.SetActive(false);
        }
    }

    public void SetFriendAnchor(GameObject friendAnchor)
    {
        _friendAnchor = friendAnchor;
    }

    public void SetSendAllAnchor(GameObject sendAllAnchor)
    {
        _sendAllAnchor = sendAllAnchor;
    }

    /// <summary>
    /// Call SetFriendAnchor and SetSendAllAnchor first: the star loader moves the invite button
    /// under _friendAnchor, and the send-all button needs _sendAllAnchor. Both loaders yield only
    /// at their end, so each one runs to completion inside StartCoroutine before Init continues.
    /// </summary>
    public void Init(string leaderboardTitle, Milestone milestone = null, int itemCap = 4, bool hidingYourself = false)
    {
        gameObject.SetActive(true);
        TitleText.Text = leaderboardTitle;
        _itemCap = itemCap;
        _hidingYourself = hidingYourself;

        bool isConnectedWithFB = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
        // The admin flag lets the leaderboard run on test friends even without a Facebook
        // connection.
        if(isConnectedWithFB || AdminFlags.IsSet("adminFlagFakeFacebookFriends"))
        {
            _fbFriends = new List<Account>();

            if(AdminFlags.IsSet("adminFlagFakeFacebookFriends"))
            {
                _fbFriends = WebUtils.PopulateTestFriends(_fbFriends, milestone, false, false);
            }
            
            // Iterate through the Chaos friends list to find those with a FB UID.
            if(ChaosSocial.Instance.Friends != null)
            {
                foreach(Account account in ChaosSocial.Instance.Friends)
                {
                    // After any test friends, only accounts with public data and a "facebook"
                    // entry in FriendData are added.
                    if(account.PublicData != null && account.FriendData.ContainsKey("facebook"))
                    {
                        _fbFriends.Add(account);
                    }
                }
            }

            if (Application.loadedLevelName == "Game")
            {
                StartCoroutine(LoadMilestoneList(milestone));
            }
            else
            {
                StartCoroutine(LoadGlobalList());
            }
            
            // The send-all button appears only with at least two friends, placed at the origin of
            // _sendAllAnchor. This runs after the loader has returned, so it overrides the
            // send-all state the star loader set.
            if (_fbFriends.Count > 1 && _sendAllAnchor != null)
            {
                SendAllLives.transform.parent = _sendAllAnchor.transform;
                SendAllLives.transform.localPosition = Vector3.zero;
                SendAllLives.SetActive(true);
                SendAllButton.SetInputDelegate(OnSendAllPressed);
            }
            else
            {
                SendAllLives.SetActive(false);
            }
        }
        else
        {
            _hasItemsToShow = false;
            TitlePlaque.SetActive(false);
        }

        OrientationMonitor.OrientationChanged += OnOrientationChanged;
        // Applies the current orientation now, so visibility follows the _hasItemsToShow value the
        // loader just set.
        OnOrientationChanged(OrientationMonitor.Current);
    }

    /// <summary>
    /// Star leaderboard for the current campaign, with faded edges and every ranked friend listed.
    /// Scroll arrows appear once it has more than ten rows.
    /// </summary>
    IEnumerator LoadGlobalList()
    {
        _hasFadedEdges = true;

        CampaignName.Text = QuestController.CurrentCampaign.HumanId;
        CampaignName.gameObject.SetActive(true);

        List<LeaderboardRecord> leaderboard = CreateLeaderboardListByStars(_fbFriends, QuestController.CurrentCampaign);

        List.ClearList(true);
        _listSlicer = new TimeSlicer(0.05f);

        int slotsAdded = 0;
        foreach (LeaderboardRecord record in leaderboard)
        {
            if (record.Account.Id == Account.Instance.Id)
            {
               // Rank is the index after sorting, which is also this row's item index in the list.
               _playerSlot = record.Rank;
            }
            StartCoroutine(AddLeaderboardSlot(record.Account, true, record.Rank, record.Score));
            slotsAdded += 1;
        }

        if (slotsAdded > 0)
        {
            _hasItemsToShow = true;
            // The invite button moves under _friendAnchor at local (181, 53), so that anchor must
            // already be set.
            InviteButton.transform.parent = _friendAnchor.transform;
            InviteButton.transform.localPosition = new Vector3(181.0f, 53.0f, InviteButton.transform.localPosition.z);
            InviteButton.SetActive(true);

            List<FriendEntry> nonAppFriends = ChaosSocial.Instance.GetNonAppFriendsFromProvider(ProviderType.FACEBOOK);
            float stackedSendAllY = 192f;
            // The send-all UI sits at y 67 when there are no non-app friends, and stacks higher at
            // y 192 otherwise.
            SendAllUIContainer.transform.localPosition = new Vector3(253f, nonAppFriends.Count == 0 ? 67f : stackedSendAllY, 0f);
            SendAllLives.SetActive(nonAppFriends.Count > 1);
        }
        else
        {
            _hasItemsToShow = false;
            TitlePlaque.SetActive(false);
            InviteButton.SetActive(false);

            SendAllLives.SetActive(false);
        }
        
        List.scrollWheelFactor = 100;

        // More than ten rows turn the arrow buttons on; otherwise the arrows are hidden and the
        // list sits at y -480.
        if (slotsAdded > 10)
        {
            ScrollArrowTop.SetActive(true);
            ScrollArrowBottom.SetActive(true);
            ScrollArrowTop.GetComponent<UIButton>().SetInputDelegate(OnTopArrow);
            ScrollArrowBottom.GetComponent<UIButton>().SetInputDelegate(OnBottomArrow);
        }
        else
        {
            HideScrollArrows(-480);
        }

        List.ScrollToItem(_playerSlot, 0.5f);

        // With 30 rows, a player at rank 2 starts at index 5. A player at rank 27 exceeds 30 - 1 -
        // 5 = 24, so the index becomes 24. A player at rank 12 starts at 12.
        if (_playerSlot < 5)
        {
            _currentTopScrollIndex = 5; // this will go to rank 1.
        }
        else if(List.Count >= 10 && _playerSlot > List.Count - 1 - 5)
        {
            _currentTopScrollIndex = List.Count - 1 - 5;
        }
        else
        {
            _currentTopScrollIndex = _playerSlot;
        }
        yield return null;
    }
    /// <summary>
    /// Milestone score list capped at four rows, with no faded edges and no arrows; the list moves
    /// to y -425.
    /// </summary>
    IEnumerator LoadMilestoneList(Milestone milestone)
    {
        CampaignName.gameObject.SetActive(false);
        _hasFadedEdges = false;
        _currentTopScrollIndex = 1;
        HideScrollArrows(-425);

        List<LeaderboardRecord> leaderboard = CreateLeaderboardListByScore(_fbFriends, milestone, 4);

        List.ClearList(true);
        _listSlicer = new TimeSlicer(0.05f);

        int slotsAdded = 0;
        foreach (LeaderboardRecord record in leaderboard)
        {
            StartCoroutine(AddLeaderboardSlot(record.Account, false, record.Rank, record.Score));
            slotsAdded += 1;
        }

        if (slotsAdded > 0)
        {
            _hasItemsToShow = true;
            // The invite button moves down 110 per row, counting at most three rows: one row gives
            // 55 - 110 = -55, and four rows give 55 - 330 = -275.
            InviteButton.transform.localPosition = new Vector3(InviteButton.transform.localPosition.x, INVITE_STARTING_Y + (-System.Math.Min(3, slotsAdded)*110), InviteButton.transform.localPosition.z);
        }
        else
        {
            TitlePlaque.SetActive(false);
            // With no rows the invite button moves up to y 160 in place of the list.
            InviteButton.transform.localPosition = new Vector3(InviteButton.transform.localPosition.x, 160.0f, InviteButton.transform.localPosition.z);
        }
        
        List.scrollWheelFactor = 100;
        yield return null;
    }

    /// <summary>
    /// Moves the list to listYPosition, keeping its x and z, and hides both arrow buttons.
    /// </summary>
    private void HideScrollArrows(float listYPosition)
    {
        List.transform.localPosition = new Vector3(
                List.transform.localPosition.x,
                listYPosition,
                List.transform.localPosition.z);
        ScrollArrowTop.SetActive(false);
        ScrollArrowBottom.SetActive(false);
    }


    private void OnBottomArrow(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Steps one item down, clamped to the last index. Reaching the last item sets the
            // index back to Count - 6: with 30 items, index 29 becomes 24.
            _currentTopScrollIndex = System.Math.Min(_currentTopScrollIndex + 1, List.Count - 1);
            List.ScrollToItem(List.GetItem(_currentTopScrollIndex), 0.3f);

            if(_currentTopScrollIndex == List.Count - 1)
            {
                _currentTopScrollIndex = List.Count - 6;
            }
        }
    }

    private void OnTopArrow(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Steps one item up, clamped to 0. Reaching 0 sets the index to 5, so the next down
            // tap scrolls to item 6.
            _currentTopScrollIndex = System.Math.Max(_currentTopScrollIndex - 1, 0);
            List.ScrollToItem(List.GetItem(_currentTopScrollIndex), 0.3f);

            if(_currentTopScrollIndex == 0)
            {
                _currentTopScrollIndex = 5; // for some darn reason the first one always rubber bands.
            }
        }
    }

    private void OnSendAllPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Only friends with FriendData whose "facebook" entry has a non-null Uid are included,
            // and one request carries all their uids.
            List<Account> friends = _fbFriends.Where(a => a.FriendData != null && a.FriendData["facebook"] != null && a.FriendData["facebook"].Uid != null).ToList();
            string[] uids = friends.Select(a => a.FriendData["facebook"].Uid).ToArray();
            FacebookRequests.Instance.SendMoreLivesReward(uids);
        }
    }

    /// <summary>
    /// Sets position, score and star mode on the row before Load, because Load reads them when it
    /// lays out the text. The row is scaled by 1.2 in x and y.
    /// </summary>
    IEnumerator AddLeaderboardSlot(Account account, bool sortByStars, int position, int score)
    {
        var obj = List.CreateItem(LeaderboardRow);
        obj.transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);

        LeaderboardRow row = obj.gameObject.GetComponent<LeaderboardRow>();
        row.RowBg.gameObject.SetActive(true);
        row.SetSortByStars(sortByStars);
        row.SetScore(score);
        row.SetParentList(List, _hasFadedEdges);
        row.SetRowIndex(position);
        row.SetPosition(position);
        row.Load(account);

        // The row is fully built before this yield, so it exists as soon as StartCoroutine
        // returns; the slicer only decides whether this coroutine ends now or one frame later.
        if(_listSlicer.CheckAndReset())
        {
            yield return null;
        }
    }

    public void OnDestroy()
    {
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
    }

    /// <summary>
    /// Keeps friends with at least one star and always adds the player from the local campaign
    /// history, even with zero stars. The player's own account is skipped among the friends so it
    /// appears only once.
    /// </summary>
    public static List<LeaderboardRecord> CreateLeaderboardListByStars(List<Account> friends, Campaign campaign)
    {
        List<LeaderboardModule.LeaderboardRecord> records = new List<LeaderboardModule.LeaderboardRecord>();

        foreach(Account account in friends)
        {
            if(account.Id == Account.Instance.Id)
            {
                continue;
            }
            int starCount = account.PublicData.GetCampaignStarsEarned(campaign);
            if(starCount > 0)
            {
                records.Add(new LeaderboardRecord(account, starCount));
            }
        }

        // player needs to be a part of this list by nature, since we do not add ourselves in this method.
        CampaignHistory playerCampaignHistory = QuestUtils.GetCampaignHistory(campaign);
        records.Add(new LeaderboardRecord(Account.Instance, playerCampaignHistory.StarsEarned));

        records.Sort();
        // Ranks are list positions, so ties still get distinct ranks: stars 9, 9 and 4 give ranks
        // 0, 1 and 2.
        int currentRank = 0;
        foreach (LeaderboardModule.LeaderboardRecord record in records)
        {
            record.Rank = currentRank++;
        }

        return records;
    }

    /// <summary>
    /// Works like the star builder but uses milestone high scores. It adds the player only when the
    /// milestone is completed and returns at most limit records.
    /// </summary>
    public static List<LeaderboardRecord> CreateLeaderboardListByScore(List<Account> friends, Milestone milestone, int limit)
    {
        List<LeaderboardRecord> records = new List<LeaderboardModule.LeaderboardRecord>();

        foreach(Account account in friends)
        {
            if(account.Id == Account.Instance.Id)
            {
                continue;
            }
            int highScore = account.PublicData.GetMilestoneHighScore(milestone);
            if(highScore > 0)
            {
                records.Add(new LeaderboardRecord(account, highScore));
            }
        }
        
        // Check and add the player record (but only if they have completed the milestone).
        MilestoneResult playerResult = QuestUtils.GetMilestoneResult(milestone);
        var playerRecord = new LeaderboardRecord(Account.Instance, playerResult.HighScore);
        if (playerResult.IsCompleted)
        {
            records.Add(playerRecord);
        }
                
        records.Sort();
        int currentRank = 0;
        foreach (LeaderboardModule.LeaderboardRecord record in records)
        {
            record.Rank = currentRank++;
        }

        // Trimming comes after ranking, so the kept records keep their ranks from the full list.
        if (records.Count > limit)
        {
            // Remove excess
            records.RemoveRange(limit, records.Count - limit);
        }

        // If the player participated but didn't get into the list, stick them in the last slot, preserving their true rank.
        if (playerResult.IsCompleted && playerRecord.Rank >= limit)
        {
            // With limit 4, a completed player ranked 6 replaces the record at index 3 and still
            // shows rank 6. A limit below 1 would index outside the list here.
            records[limit - 1] = playerRecord;
        }

        return records;
    }
}
