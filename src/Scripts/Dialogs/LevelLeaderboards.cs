/*
 * Builds the row of friend scores shown under a level, with a Facebook connect or invite button
 * beside it. Init gathers the player's Facebook friends, plus test friends when the admin flag is
 * set. It asks LeaderboardModule for SLOT_COUNT ranked records, places a slot for each and stores
 * the scores of friends the player beat in FacebookStories.FriendScores. With nobody but the
 * player listed, the button becomes an invite; when not connected, it offers to connect. Taps run
 * HandleFacebookPressed, which either invites or authenticates and then reruns Init.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using ClientSDK.Renrevel;

public class LevelLeaderboards : BaseScript
{
    private const int SLOT_COUNT = 4;
    /// <summary>
    /// Slots start at x -450, so four slots sit at -450, -160, 130 and 420.
    /// </summary>
    private const float SLOT_SPACING = 290;

    public GameObject LeaderboardSlotPrefab;
    public GameObject FacebookButton;
    public SpriteText FacebookButtonText;
    public GameObject ConnectDescription;
    public GameObject LoadingEgg;

    private List<GameObject> _slots;
    private GameObject _fbOfferMessage;
    private Milestone _milestone;

    /// <summary>
    /// When set, replaces the default invite request in invite mode.
    /// </summary>
    private System.Action _inviteCallback;
    /// <summary>
    /// Set once Init switches the button to invite mode; taps then invite instead of connecting.
    /// </summary>
    private bool _inviteButtonActive;

    public void Init(Milestone milestone)
    {
        _milestone = milestone;
        _slots = new List<GameObject>();

        float positionX = -450;
        bool connected = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
       
        if (connected || AdminFlags.IsSet("adminFlagFakeFacebookFriends"))
        {
            List<Account> friends = new List<Account>();
            if (AdminFlags.IsSet("adminFlagFakeFacebookFriends"))
            {
                friends = WebUtils.PopulateTestFriends(friends, milestone, false, false);
            }

	        if (ChaosSocial.Instance.Friends != null)
	        {
	            foreach (Account friend in ChaosSocial.Instance.Friends)
	            {
                    // Only friends with public data and a facebook entry are ranked.
                    if (friend.PublicData != null && friend.FriendData.ContainsKey("facebook")) 
                    {
                        friends.Add(friend);
                    }
	            }
	        }

            List<LeaderboardModule.LeaderboardRecord> list = LeaderboardModule.CreateLeaderboardListByScore(friends, milestone, SLOT_COUNT);

            MilestoneResult results = QuestUtils.GetMilestoneResult(milestone);
            // A positive high score counts as a win, and only then is FriendScores rebuilt.
            bool won = (results != null && results.HighScore > 0);
            int playerHighScore = 0;
            if (won)
            {
                playerHighScore = results.HighScore;

                //Populate the list of friends to iterate through and see if the player's highscore for that level is greater than theirs, we can then post the story
                FacebookStories.FriendScores = new Dictionary<string, int>();

                foreach(LeaderboardModule.LeaderboardRecord record in list)
                {
                    // Keeps friends with a nonzero score below the player's and skips the player's
                    // own record. With the player at 5000, a friend at 3000 is added, while
                    // friends at 0 or 6000 are not.
                    if (record.Score > 0 && playerHighScore > record.Score && record.Account.Id != Account.Instance.Id)
                    {
                        if (record.Account.FriendData.ContainsKey("facebook"))
                        {
                            string playerUid = record.Account.FriendData["facebook"].Uid;
                            if (playerUid != null)
                            {
                                FacebookStories.FriendScores.Add(playerUid, record.Score);
                            }
                        }
                    }
                }
            }

            int i = 0;
            foreach (var record in list)
            {
                // Slot i is placed at x -450 + i * 290.
                AddLeaderboardSlot(record.Account, positionX + i * SLOT_SPACING, record.Rank, record.Score);

                i++;
            }

            // Invite mode applies when the list is empty or its only record is the player.
            if (i == 0 || (i == 1 && list[0].Account.Id == Account.Instance.Id))
            {
                FacebookButton.SetActive(true);
                ConnectDescription.SetActive(true);

                UIButton fbButton = FacebookButton.GetComponent<UIButton>();
                fbButton.spriteText.Text = "Invite";
                SpriteText connectText = ConnectDescription.GetComponent<SpriteText>();
                connectText.Text = "Invite your friends to play!";

                FacebookButton.GetComponent<UIButton>().AddInputDelegate(OnFacebookPressed);
                _inviteButtonActive = true;

                // With only the player's slot shown, the button and its text shift to x 125 beside
                // it, and the slot's rank display is hidden.
                if(i == 1 && list[0].Account.Id == Account.Instance.Id)
                {
                    Vector3 v = FacebookButton.gameObject.transform.localPosition;
                    FacebookButton.gameObject.transform.localPosition = new Vector3(125, v.y, v.z);

                    Vector3 c = connectText.transform.localPosition;
                    connectText.transform.localPosition = new Vector3(125, c.y, c.z);

                    _slots[0].GetComponent<LeaderboardSlot>().LeaderboardPosition.SetActive(false);
                }
            }
            else
            {
                FacebookButton.SetActive(false);
                ConnectDescription.SetActive(false);
            }
        }
        else
        {
            // Not connected: the button stays in connect mode. The offer message is created only
            // once, and only when Facebook isn't among the player's networks.
            FacebookButton.GetComponent<UIButton>().AddInputDelegate(OnFacebookPressed);
            FacebookButton.SetActive(true);

            if (!ChaosSocial.Instance.IsInNetworks(ProviderType.FACEBOOK) && _fbOfferMessage == null)
            {
                GameObject resource = (GameObject)Resources.Load("Prefabs/Offers/FacebookOfferMessage", typeof(GameObject));
                _fbOfferMessage = (GameObject)Instantiate(resource);
                _fbOfferMessage.transform.parent = gameObject.transform;
                _fbOfferMessage.transform.localPosition = new Vector3(-395, -109, -1);
                _fbOfferMessage.GetComponent<FacebookOfferMessage>().Init();
                _fbOfferMessage.GetComponent<FacebookOfferMessage>().MessageButton.SetInputDelegate(OnOfferPressed);
            }
        }
    }

    private void AddLeaderboardSlot(Account account, float xPosition, int position, int score)
    {
        GameObject slot = (GameObject)Instantiate(LeaderboardSlotPrefab);
        _slots.Add(slot);
        LeaderboardSlot slotScript = slot.GetComponent<LeaderboardSlot>();

        slot.transform.parent = gameObject.transform;
        slot.transform.localPosition = new Vector3(xPosition, 37, -20);
        slotScript.Init(account, position, score);
    }

    private void OnOfferPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            StartCoroutine(HandleFacebookPressed());
        }
    }

    private void OnFacebookPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            StartCoroutine(HandleFacebookPressed());
        }
    }

    public void SetInviteCallback(System.Action callback)
    {
        _inviteCallback = callback;
    }

    /// <summary>
    /// In invite mode, calls the callback or sends a default invite and stops. Otherwise it hides
    /// the offer and stops with "Not Online" when offline. It then hides the button while
    /// authenticating, shows it again if still not connected, and reruns Init.
    /// </summary>
    private IEnumerator HandleFacebookPressed()
    {
        if(_inviteButtonActive)
        {
            if (_inviteCallback != null)
            {
                _inviteCallback();
            }
            else
            {
                FacebookRequests.Instance.SendInviteRequest(null);
            }
            yield break;
        }

        if (_fbOfferMessage != null)
        {
            _fbOfferMessage.SetActive(false);
        }

        if (DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.OFFLINE)
        {
            FacebookButtonText.Text = "Not Online";
            yield break;
        }

        FacebookButtonText.Text = "Connect";
        FacebookButton.SetActive(false);
        ConnectDescription.SetActive(false);
        // Init adds this delegate back where it needs it, so removing it here avoids a second
        // copy.
        FacebookButton.GetComponent<UIButton>().RemoveInputDelegate(OnFacebookPressed);

        LoadingEgg.SetActive(true);
        yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
        LoadingEgg.SetActive(false);

        // The connection failed, display the connect button
        if(!ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
        {
            FacebookButton.SetActive(true);
            ConnectDescription.SetActive(true);				
        }

        Init(_milestone);
    }

	/// <summary>
	/// Detaches the button's tap delegate when this object is destroyed.
	/// </summary>
	public void OnDestroy()
	{
		FacebookButton.GetComponent<UIButton>().RemoveInputDelegate(OnFacebookPressed);
	}
}
