/*
 * Sends and receives Facebook app requests for lives, diplomas, gift boxes and invites, and turns
 * incoming ones into IMessage items for the game. Outgoing asks and invites first show a
 * friend-selection dialog in a coroutine. Rewards go straight to given ids. Both end in
 * SendTargetedRequest, which sends recipients in batches one after another and records each
 * successful send per recipient, so CanSend can enforce a 24-hour limit. Incoming requests come
 * from FetchRequests and OnGetAppRequestsComplete, which parse the request data, drop and delete
 * invalid or duplicate ones, and raise OnMessagesReceived. FacebookRequest.Process then credits a
 * reward or answers an ask. Awake must run first, since it sets Instance and creates the lists
 * that every other member uses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using Facebook;
using ClientSDK.Utils;

/// <summary>
/// JSON payload attached to each outgoing request by GenerateRequestMetadata and read back on
/// fetch, so the receiver learns the request type and the campaign it belongs to.
/// </summary>
public class RequestMetadata
{    
    public FacebookRequestType RequestType;
    public string CampaignId;
    
    public RequestMetadata() { }
}

/// <summary>
/// Per-recipient memory of when each request type was last sent to that recipient; one instance per
/// user id lives in the "fbRequestRecords" dictionary that FacebookRequests persists.
/// </summary>
public class RequestRecord
{
    /// <summary>
    /// Values are local DateTime.Now ticks; the dictionary stays null until the first Record call,
    /// which CanSend treats as nothing sent.
    /// </summary>
    private Dictionary<FacebookRequestType, long> Timestamps;

    public RequestRecord() { }

    public bool CanSend(FacebookRequestType type) 
    {
        if (Timestamps != null && Timestamps.ContainsKey(type))
        {
            DateTime prev = new DateTime(Timestamps[type]);
            // Window is measured from the last send: recorded at 10:00, a check at 09:00 the next
            // day is 23 hours and returns false, while a check at 10:00 is 24 hours, not under 24,
            // and returns true.
            if ((DateTime.Now - prev).TotalHours < 24) { return false; }
        }
        return true;
    }

    public void Record(FacebookRequestType type)
    {
        if (Timestamps == null) { Timestamps = new Dictionary<FacebookRequestType, long>(); }
        // Overwrites any earlier tick, so each send restarts the 24-hour window for that type.
        Timestamps[type] = DateTime.Now.Ticks;
    }    
}

public class FacebookRequest : IMessage
{
    /// <summary>
    /// Prefixed with the campaign id and an underscore to give each campaign its own stored list of
    /// diploma senders.
    /// </summary>
    private const string FacebookRequestLogKey = "diplomaContributorsFBRequestsLog";

    #region Constructor
    public FacebookRequest(string id, string username, string userid, string recipientId, string campaignId, FacebookRequestType type)
    {
        Id = id;
        SenderName = username;
        SenderId = userid;
        RecipientId = recipientId;
        Type = type;
        // A null or empty campaign id becomes "main", the same campaign that Message, Icon and
        // Process fall back to when a lookup fails.
        CampaignId = !String.IsNullOrEmpty(campaignId) ? campaignId : "main";
    }
    #endregion

    #region IMessage Properties
    public string Id { get; private set; }
    public string SenderName { get; private set; }
    public string SenderId { get; private set; }
    public string RecipientId { get; private set; }
    public FacebookRequestType Type { get; private set; }
    public string CampaignId { get; private set; }
    
    public string Title 
    { 
        get { return SenderName; }
    }

    public string Message
    {
        get 
        {
            // Keeps only the first word of the sender's name: "Ann Lee" gives "Ann", a name with
            // no space is kept whole, and an empty name gives an empty string.
            string message = SenderName.Substring(0, SenderName.IndexOf(' ') == -1 ? SenderName.Length : SenderName.IndexOf(' '));
            message += " ";
            Campaign campaign = DataCache.Find<Campaign>(CampaignId);
            // Requests naming a campaign that is not in the cache use the "main" campaign's
            // diploma name instead.
            if (campaign == null) { campaign = DataCache.Find<Campaign>("main"); }
            // Types without a case here, such as GIFTBOX, INVITE or NONE, leave the message as
            // just the first name and a trailing space.
            switch (Type)
            {
                case FacebookRequestType.DIPLOMAS_ASK:
                    message += "needs a " + campaign.DiplomaName + "!";
                    break;
                case FacebookRequestType.DIPLOMAS_REWARD:
                    message += "sent you a " + campaign.DiplomaName + "!";
                    break;
                case FacebookRequestType.LIVES_ASK:
                    message += "needs more lives!";
                    break;
                case FacebookRequestType.LIVES_REWARD:
                    message += "sent you an extra life!";
                    break;
            }
            return message;
        }
    }

    public string Icon
    {
        get
        {
            // Diploma types use the campaign's diploma name as the icon name, life types use
            // "Life", and every other type gets an empty string.
            string icon = string.Empty;
            switch (Type)
            {
                case FacebookRequestType.DIPLOMAS_ASK:
                case FacebookRequestType.DIPLOMAS_REWARD:
                    Campaign campaign = DataCache.Find<Campaign>(CampaignId);
                    if (campaign == null) { campaign = DataCache.Find<Campaign>("main"); }
                    icon = campaign.DiplomaName;
                    break;
                case FacebookRequestType.LIVES_ASK:
                case FacebookRequestType.LIVES_REWARD:
                    icon = "Life";
                    break;
            }
            return icon;
        }
    }

    /// <summary>
    /// Asks are answered by sending the matching reward back to the sender. Rewards and gift boxes
    /// are credited to the local account. Returns false for any other type without tracking
    /// analytics, so callers can tell unhandled requests apart.
    /// </summary>
    public bool Process()
    {
        switch (Type)
        {
            case FacebookRequestType.DIPLOMAS_ASK:
                // The reward carries the campaign of the incoming ask, not the player's current
                // campaign, so the asker gets a diploma for the campaign they asked about.
                FacebookRequests.Instance.SendDiplomaReward(DataCache.Find<Campaign>(CampaignId) ?? DataCache.Find<Campaign>("main"), SenderId);
                break;
            case FacebookRequestType.LIVES_ASK:
                FacebookRequests.Instance.SendMoreLivesReward(SenderId);
                break;
            case FacebookRequestType.DIPLOMAS_REWARD:
                Account.Instance.PrivateData.AddDiploma(CampaignId);
                // Appends the sender to this campaign's stored contributor list, starting from an
                // empty array when nothing is stored yet; a repeat sender is added again rather
                // than merged.
                string[] log = new string[] { };
                if (LocalStorage.Instance.HasKey(CampaignId + "_" + FacebookRequestLogKey))
                {
                    log = LocalStorage.Instance.LoadObject<string[]>(CampaignId + "_" + FacebookRequestLogKey);
                }

                List<string> diplomaContributors = new List<string>(log);
                diplomaContributors.Add(SenderId);
                LocalStorage.Instance.StoreObject(CampaignId + "_" + FacebookRequestLogKey, diplomaContributors.ToArray());
                break;
            case FacebookRequestType.LIVES_REWARD:
                Account.Instance.PrivateData.AddLife();
                break;
            case FacebookRequestType.GIFTBOX:
                Account.Instance.PrivateData.AddGiftBox();
                break;
            default: return false;
        }
        // Only reached for the handled types, so each accepted request is tracked once with the
        // lower-cased type name.
        Analytics.TrackViralRequestAccept(ProviderType.FACEBOOK, Type.ToString().ToLower(), SenderId);
        return true;
    }

    public void Delete()
    {
        // Removal from the pending list and on Facebook happens only while logged in; otherwise
        // this call does nothing.
        FacebookRequests.Instance.DeleteRequest(this);
    }
    #endregion
}

/// <summary>
/// Scene singleton that owns all Facebook request traffic; FacebookRequest reaches it through
/// Instance for replies and deletion.
/// </summary>
public class FacebookRequests : UIScript
{
    /// <summary>
    /// LocalStorage key for the ids of requests deleted from this device; fetched requests with
    /// these ids are dropped even if Facebook still returns them.
    /// </summary>
    private const string DeletedKey = "fbRequestsDeleted";

    #region Events
    /// <summary>
    /// Raised only after a fetch whose response has a "data" list, with the requests that survived
    /// filtering.
    /// </summary>
    public event Action<IMessage[]> OnMessagesReceived;
    #endregion

    #region Fields
    /// <summary>
    /// Filtered incoming requests from the latest successful fetch; each fetch replaces the whole
    /// list.
    /// </summary>
    private List<FacebookRequest> _requests;
    private List<string> _deleted;
    /// <summary>
    /// Keyed by recipient user id; written to LocalStorage under "fbRequestRecords" after every
    /// successful batch and reloaded in Awake.
    /// </summary>
    private Dictionary<string, RequestRecord> _recorded;
    private static FacebookRequests s_instance;
    
    /// <summary>
    /// Set while a Graph API fetch is in flight so FetchRequests cannot start a second one; cleared
    /// on every exit path of OnGetAppRequestsComplete.
    /// </summary>
    private bool _fetching;
    #endregion
    
    #region Properties
    public FacebookRequest[] PendingRequests
    {
        // Returns a copy, so callers cannot change the internal list.
        get { return _requests.ToArray(); }
    }

    public static FacebookRequests Instance
    {
        // Holds the component whose Awake ran most recently, and is null before any Awake.
        get { return s_instance; }
    }
    #endregion

    #region Unity Fields
    /// <summary>
    /// Modal dialog prefab shown by SendRequestCo; its result is the list of user ids the player
    /// picked.
    /// </summary>
    public GameObject MFSDialogPrefab;
    #endregion
    
    #region Unity Methods
    /// <summary>
    /// Restores deleted ids and send records from LocalStorage; when a key is absent the matching
    /// collection stays empty.
    /// </summary>
    public void Awake()
    {
        s_instance = this;
        _requests = new List<FacebookRequest>();
        _deleted = new List<string>();
        if (LocalStorage.Instance.HasKey(DeletedKey))
        {
            _deleted = new List<string>(LocalStorage.Instance.LoadObject<string[]>(DeletedKey));
        }

        _recorded = new Dictionary<string, RequestRecord>();
        if (LocalStorage.Instance.HasKey("fbRequestRecords"))
        {
            _recorded = LocalStorage.Instance.LoadObject<Dictionary<string, RequestRecord>>("fbRequestRecords");
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Determines if the app is allowed to send request of the given type to the given user.
    /// </summary>
    /// <param name="type">The request type.</param>
    /// <param name="toUserId">The request recepient ID.</param>
    /// <returns>True if the request is allowed to be sent, false if the limit of requests per time has been exceeded.</returns>
    public bool CanSend(FacebookRequestType type, string toUserId)
    {
        // can't send - no id given
        if (string.IsNullOrEmpty(toUserId))
            return false;

        // diploma or life rewards are always allowed to be sent
        if (type == FacebookRequestType.DIPLOMAS_REWARD || type == FacebookRequestType.LIVES_REWARD)
            return true;

        // if the given id is recorded - we check if its request of the given type can be sent
        if (_recorded.ContainsKey(toUserId))
        {
            // For example, a LIVES_ASK sent to this user 12 hours ago returns false until 24 hours
            // have passed.
            return _recorded[toUserId].CanSend(type);
        }

        // Users never sent anything are always allowed; INVITE and GIFTBOX also follow the record
        // check above rather than the reward shortcut.
        return true;
    }

	/// <summary>
    /// Sends an invitation to multiple users. Displays the standard Facebook multi friend selection dialog.
	/// </summary>
	public void SendInviteRequest(Action callback = null)
    {
        // An empty array opens the dialog with nobody preselected.
        SendInviteRequest(new string[] { }, callback);
    }
	
    /// <summary>
    /// Sends an invitation to a single user. Displays the standard Facebook multi friend selection dialog with the given user pre-selected.
    /// </summary>
    /// <param name="recipientUid">Id of the user to invite.</param>
    public void SendInviteRequest(string recipientUid, Action callback = null)
    {
        Debug.Log("FacebookRequest.SendInviteRequest() recipientUid = " + recipientUid);
        SendInviteRequest(new string[] { recipientUid }, callback);
    }

    /// <summary>
    /// Sends an invitation to multiple users. Displays the standard Facebook multi friend selection dialog with the given users pre-selected.
    /// </summary>
    /// <param name="recipientUids">Array of user ids to invite.</param>
    public void SendInviteRequest(string[] recipientUids, Action callback = null)
    {
        string title = "Invite Friends";
        string message = "Come join me at the Dragon Academy!";
        // Invites are tagged with the current campaign id, but fetched INVITE requests are
        // discarded whatever their campaign.
        SendRequest(title, message, recipientUids, FacebookRequestType.INVITE, QuestController.CurrentCampaign.Id, callback);
    }

    /// <summary>
    /// Sends a request to the user's friend group asking them to send them an additional life.
    /// </summary>
    public void SendMoreLivesRequest()
    {
        string title = "Ask for Lives";
        string message = PlayerName + " needs more lives! Play now and help them out!";
        // Passes null as the preselection, so the dialog is opened with no preselected ids.
        SendRequest(title, message, null, FacebookRequestType.LIVES_ASK, QuestController.CurrentCampaign.Id);
    }

    /// <summary>
    /// Sends a life reward (in the form of a targeted request) to the specified user.
    /// </summary>
    /// <param name="recipientUid"></param>
    public void SendMoreLivesReward(string recipientUid)
    {
        SendMoreLivesReward(new string[] { recipientUid });
    }

    /// <summary>
    /// Sends a life reward (in the form of a targeted request) to multiple users.
    /// </summary>
    /// <param name="recipientUids"></param>
    public void SendMoreLivesReward(string[] recipientUids)
    {
        string title = "Give Them A Life";
        string message = PlayerName + " sent you a life! Play now to claim it!";
        // Rewards skip the selection dialog and go to the given ids as a single batch.
        SendTargetedRequest(title, message, recipientUids, FacebookRequestType.LIVES_REWARD, QuestController.CurrentCampaign.Id);
    }

    /// <summary>
    /// Sends a request to the user's friend group asking them to send them a diploma for the current campaign.
    /// </summary>
    public void SendDiplomaRequest()
    {
        string title = "Ask for " + QuestController.CurrentCampaign.DiplomaNamePlural;
        string message = PlayerName + " needs a " + QuestController.CurrentCampaign.DiplomaName + " to continue the adventure. Play now to help them out!";
        // Tagged with the current campaign so the friend's reply sends a diploma for that
        // campaign.
        SendRequest(title, message, null, FacebookRequestType.DIPLOMAS_ASK, QuestController.CurrentCampaign.Id);
    }

    /// <summary>
    /// Sends a diploma reward (in the form of a targeted request) to the specified user.
    /// </summary>
    /// <param name="recipientUid"></param>
    public void SendDiplomaReward(Campaign campaign, string recipientUid)
    {
        string title = "Give Them A " + campaign.DiplomaName;
        string message = PlayerName + " sent you a " + campaign.DiplomaName.ToLower() + "! Play now to claim it and continue your adventure!";
        // Campaign is passed in rather than read from QuestController, so a reply from Process can
        // target the asker's campaign.
        SendTargetedRequest(title, message, recipientUid, FacebookRequestType.DIPLOMAS_REWARD, campaign.Id);
    }
    #endregion

    #region Private Methods
    private string PlayerName
    {
        get
        {
            // Used in every outgoing message, falling back to "Your friend" when the account has
            // no display name.
            return !string.IsNullOrEmpty(Account.Instance.DisplayName) ? Account.Instance.DisplayName : "Your friend";
        }
    }

    private void SendTargetedRequest(string title, string message, string recipientId, FacebookRequestType requestType, string campaignId, Action callback = null)
    {
        string[] recipients = new string[] { recipientId };
        SendTargetedRequest(title, message, recipients, requestType, campaignId, callback);
    }

    private void SendTargetedRequest(string title, string message, string[] recipients, FacebookRequestType requestType, string campaignId, Action callback = null)
    {
        List<string[]> batches = new List<string[]>();
        batches.Add(recipients);
        SendTargetedRequest(title, message, batches, requestType, campaignId, callback);
    }

    /// <summary>
    /// Sends the first batch and hands the remaining ones to the response handler, which calls this
    /// method again, so batches go out strictly one after another. The callback runs once, after
    /// the last batch. A failed batch is logged and not recorded, but the following batches are
    /// still sent. When not logged in, nothing is sent and the callback never runs.
    /// </summary>
    private void SendTargetedRequest(string title, string message, List<string[]> batches, FacebookRequestType requestType, string campaignId, Action callback = null)
    {
        if (FB.IsLoggedIn)
        {
            string[] batch = batches[0];
            // With three batches, the first is sent and the other two are kept for the next call;
            // with one batch the remainder becomes null, which marks this as the last send.
            batches = batches.Count > 1 ? batches.GetRange(1, batches.Count - 1) : null;
                
            // Serialized type and campaign go out as the request data that
            // OnGetAppRequestsComplete later reads from each request's "data" field.
            string meta = GenerateRequestMetadata(requestType, campaignId);
            FacebookDelegate d = (FBResult response) =>
            {
                if (!string.IsNullOrEmpty(response.Error))
                {
                    Logger.LogError(string.Format("FB.AppRequest Type: '{0}' Error: {1}", requestType, response.Error));
                }
                else
                {
                    UnityEngine.Debug.Log(string.Format("FB.AppRequest Type: '{0}' Response: {1}", requestType, response.Text));
                    // Only successful batches count toward analytics and the per-recipient 24-hour
                    // limit.
                    Analytics.TrackViralRequestSend(ProviderType.FACEBOOK, requestType.ToString().ToLower(), batch.Length);
                    RecordRequestsSent(requestType, batch);
                }

                if (batches != null)
                {
                    SendTargetedRequest(title, message, batches, requestType, campaignId, callback);
                }
                else if (callback != null)
                {
                    callback();
                }
            };
            FB.AppRequest(message, batch, string.Empty, null, null, meta, title, d);
        }
    }

    private void SendRequest(string title, string message, string[] preselected, FacebookRequestType requestType, string campaignId, Action callback = null)
    {
        // Runs as a coroutine because the flow waits on timers and a modal dialog.
        StartCoroutine(SendRequestCo(title, message, preselected, requestType, campaignId, callback));
    }
    
    /// <summary>
    /// Waits briefly, dismisses any open dialog and waits again, then shows the selection dialog
    /// and sends the picked ids in batches. An empty or cancelled selection goes straight to the
    /// callback without sending anything.
    /// </summary>
    private IEnumerator SendRequestCo(string title, string message, string[] preselected, FacebookRequestType requestType, string campaignId, Action callback = null)
    {
        Debug.Log("FacebookRequest.SendRequest() FB.IsLoggedIn = " + FB.IsLoggedIn);
        yield return new WaitForSeconds(0.2f);
        
        if(CurrentDialog != null)
        {
            // Closes the open dialog through its click handler before the modal is shown, with a
            // second short wait so the two do not overlap.
            CurrentDialog.OnClick();
            yield return new WaitForSeconds(0.2f);
        }
        
        MFSDialogInput input = new MFSDialogInput() { Title = title, PreselectedUids = preselected, RequestType = requestType };
        IAsyncRoutine<List<string>> mfs = this.ShowModalDialog<MFSDialogInput, List<string>>(MFSDialogPrefab, input, false, true, true, 0.3f);
        yield return StartCoroutine(mfs);
        // Cleared once the selection dialog has finished.
        CurrentDialog = null;

        if (mfs.Value != null && mfs.Value.Count > 0)
        {
            List<string> recipients = mfs.Value;
                
            // break the set of recipients into batches of up to 45 for Facebook (17 more to max of 62)
            List<string[]> batches = new List<string[]>();
            // For example, 100 selected ids give batches of 45, 45 and 10.
            int index = 0;
            while(index < recipients.Count)
            {
                int remaining = recipients.Count - index;
                int count = remaining > 45 ? 45 : remaining;
                List<string> batch = recipients.GetRange(index, count);
                batches.Add(batch.ToArray());
                index += count;
            }

            if (batches.Count > 0)
            {
                SendTargetedRequest(title, message, batches, requestType, campaignId, callback);
            }
            else if (callback != null)
            {
                callback();
            }
        }
        else if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Marks every recipient of a successful batch and persists the whole dictionary at once.
    /// </summary>
    private void RecordRequestsSent(FacebookRequestType type, string[] recipients)
    {
        foreach (string recipient in recipients)
        {
            if (!_recorded.ContainsKey(recipient)) { _recorded.Add(recipient, new RequestRecord()); }
            _recorded[recipient].Record(type);
        }
        LocalStorage.Instance.StoreObject("fbRequestRecords", _recorded);
    }

    private string GenerateRequestMetadata(FacebookRequestType requestType, string campaignId)
    {
        RequestMetadata meta = new RequestMetadata() { RequestType = requestType, CampaignId = campaignId };
        return Json.GetJsonString(meta, false, true);
    }

    private RequestMetadata ParseRequestMetadata(string json)
    {
        RequestMetadata meta = Json.GetObjectFromJson<RequestMetadata>(json);
        if (meta == null) { meta = new RequestMetadata(); }
        if (string.IsNullOrEmpty(meta.CampaignId)) { meta.CampaignId = "main"; }
        return meta;
    }

    /// <summary>
    /// Fetches the requests that are being sent to the application from other playes.
    ///
    /// Calling this request causes no errors even if the requests are empty or 
    /// the user is not logged in (the methods will silently fail).
    /// </summary>
    public void FetchRequests()
    {
        // Does nothing while logged out or while a fetch is already running, and no event is
        // raised in either case.
        if (FB.IsLoggedIn && !_fetching)
        {
            _fetching = true;
            FB.API("me/apprequests", HttpMethod.GET, OnGetAppRequestsComplete, null);
        }
    }

    /// <summary>
    /// Deletes a request.
    /// </summary>
    /// <param name="request">The request to delete.</param>
    public void DeleteRequest(FacebookRequest request)
    {
        // While logged in, drops the request from the pending list, issues a Graph API DELETE
        // whose result is only logged, and persists the id so later fetches skip it.
        if (FB.IsLoggedIn)
        {
            _requests.Remove(request);
            string requestId = request.Id;
            // Builds the id as request id plus "_" plus recipient id: "123" with recipient "456"
            // becomes "123_456", while "123_456" is left unchanged.
            if (!requestId.EndsWith(request.RecipientId))
            {
                requestId = requestId + "_" + request.RecipientId;
            }
            FB.API(requestId, HttpMethod.DELETE,
                delegate(FBResult response)
                {
                    if (!string.IsNullOrEmpty(response.Error))
                    {
                        Logger.LogError("FB request delete error: " + response.Error);
                    }
                    else
                    {
                        Logger.Log("FB request delete result: " + response.Text);
                    }
                }, null);
            // Stores the id as fetched, not the suffixed form, because that is what the fetch
            // filter compares against.
            _deleted.Add(request.Id);
            LocalStorage.Instance.StoreObject(DeletedKey, _deleted.ToArray());
        }
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Turns the "me/apprequests" response into FacebookRequest objects. Drops deleted, INVITE,
    /// NONE, surplus life-reward and unusable diploma-reward requests, then duplicates from the
    /// same sender with the same type. It deletes all dropped requests and publishes the rest.
    /// </summary>
    private void OnGetAppRequestsComplete(FBResult response)
    {
        if (!string.IsNullOrEmpty(response.Error))
        {
            Logger.LogError("FB AppRequest Error: " + response.Error);
            _fetching = false;
            return;
        }
		
        Dictionary<string, object> info = Json.GetObjectFromJson<Dictionary<string, object>>(response.Text);
        if (info != null &&  info.ContainsKey("data"))
        {
            _requests = new List<FacebookRequest>();
            List<FacebookRequest> requests = new List<FacebookRequest>();
            // Each entry is read as a dictionary with "id", optional "from" and "to" objects, and
            // an optional "data" string.
            foreach (object obj in (info["data"] as Array))
            {
                Dictionary<string, object> request = obj as Dictionary<string, object>;
                string requestId = request["id"] as string;
                string username = string.Empty;
                string userId = string.Empty;
                Dictionary<string, object> user = request["from"] as Dictionary<string, object>;
                if (user != null)
                {
                    username = user["name"] as string;
                    userId = user["id"] as string;
                }

                string recipientId = string.Empty;
                Dictionary<string, object> recipients = request["to"] as Dictionary<string, object>;
                if (recipients != null)
                {
                    recipientId = recipients["id"] as string;
                }

                FacebookRequestType requestType = FacebookRequestType.NONE;
                string campaignId = string.Empty;
                if (request.ContainsKey("data"))
                {
                    string data = request["data"] as string;
                    // Data that is exactly an enum member name is used directly; Enum.IsDefined is
                    // case-sensitive, so the ignore-case flag on Parse never widens what is
                    // accepted. Any other non-empty data is tried as RequestMetadata JSON.
                    if (!string.IsNullOrEmpty(data) && Enum.IsDefined(typeof(FacebookRequestType), data))
                    {
                        requestType = (FacebookRequestType)Enum.Parse(typeof(FacebookRequestType), data, true);
                    }
                    else if (!string.IsNullOrEmpty(data))
                    {
                        RequestMetadata meta = null;
                        try
                        {
                            meta = Json.GetObjectFromJson<RequestMetadata>(data);
                        }
                        catch (Exception ex)
                        {
                            // Unparseable data is logged and leaves the type as NONE, so the
                            // filter below drops the request.
                            Debug.LogException(ex);
                            meta = null;
                        }

                        if (meta != null)
                        {
                            requestType = meta.RequestType;
                            campaignId = meta.CampaignId;
                        }
                    }
                }

                // An empty campaign id here becomes "main" inside the constructor.
                FacebookRequest fbRequest = new FacebookRequest(requestId, username, userId, recipientId, campaignId, requestType);
                requests.Add(fbRequest);
            }
            
            List<FacebookRequest> invalidated = new List<FacebookRequest>();
            int lifeRewards = 0;
            foreach (FacebookRequest request in requests)
            {
                if (_deleted.Contains(request.Id))                        { invalidated.Add(request); } 
                else if (request.Type == FacebookRequestType.INVITE ||
                         request.Type == FacebookRequestType.NONE)        { invalidated.Add(request); }
                
                else if (request.Type == FacebookRequestType.LIVES_REWARD)
                {                                                           
                    // Counts life rewards in response order: the first five are kept and the sixth
                    // and later are dropped, with same-sender duplicates still counting toward the
                    // five.
                    if (++lifeRewards > 5)                                   { invalidated.Add(request); }
                }
                else if (request.Type == FacebookRequestType.DIPLOMAS_REWARD)
                {
                    Campaign campaign = QuestUtils.GetCampaign(request.CampaignId);
                    Quest quest = QuestUtils.GetLastUnlockedQuest(campaign);
                    Milestone milestone = QuestUtils.GetLastActiveMilestone(quest);
                    // A diploma reward is kept only when the last active milestone of the
                    // campaign's last unlocked quest is the final one and that quest has an end
                    // milestone; otherwise it is dropped.
                    if (!milestone.IsLastMilestone || !quest.HasQuestEndMilestone) { invalidated.Add(request); }
                }
            }
            
            foreach(FacebookRequest request in invalidated)
            {
                requests.Remove(request);
            }
            
            // Clean up batching
            _deleted = new List<string>();
            // Keeps the earliest request for each sender and type pair: with three LIVES_ASK
            // requests from one sender at positions 0, 1 and 2, the pass at index 0 removes the
            // other two. The bound is re-read on each pass because the list shrinks.
            for (int index = 0; index < requests.Count - 1; index++)
            {
                FacebookRequest request = requests[index];
                List<FacebookRequest> possibleDuplicates = new List<FacebookRequest>();
                foreach (FacebookRequest r in requests)
                {
                    if (r.Type == request.Type && r.SenderId == request.SenderId && r.Id != request.Id) { possibleDuplicates.Add(r); }
                }
                foreach (FacebookRequest r in possibleDuplicates)
                {
                    invalidated.Add(r);
                    requests.Remove(r);
                }
            }
            
            // Auto delete extra messages
            foreach (FacebookRequest request in invalidated)
            {
                // Every dropped request, duplicates included, is deleted on Facebook and its id
                // recorded.
                DeleteRequest(request);
            }
            
            _requests = requests.GetRange(0, requests.Count);

            if (OnMessagesReceived != null)
            {
                OnMessagesReceived(_requests.ToArray());
            }
        }

        // Also reached when the response has no "data" list; in that case no event fires and the
        // previous pending list is kept.
        _fetching = false;
    }
    #endregion
}
