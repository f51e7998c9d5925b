/*
 * Keeps one network provider object per ProviderType and moves each through connecting, server
 * authentication, friend upload and friend fetch, and forwards scores and achievements to them.
 * Authenticate is the main path. It connects a provider and sends every provider that has a Uid to
 * the app server. It then stores the returned account or providers on Account.Instance, resolves a
 * 409 through the handler given to SetConflictHandler, uploads the provider's friends and fetches
 * the server friend list into Friends. GetFriendsByMilestone builds a per-campaign cache from
 * Friends on demand, and replacing Friends drops that cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

using UnityEngine;

public class ChaosSocial : BaseScript
{
    /// <summary>
    /// Result that Authenticate yields as a value of its enumerator; the shown code never yields
    /// NONE.
    /// </summary>
    public enum AuthenticationStatus
    {
        NONE,
        SUCCESS,
        AUTH_FAIL,
        CONNECT_FAIL,
        CONFLICT_SWITCH
    }

    /// <summary>
    /// Filled only through AddProvider, with one provider per type; nothing here removes entries,
    /// so Forget leaves a provider in place for reuse.
    /// </summary>
    private Dictionary<ProviderType, INetworkProvider> Networks = new Dictionary<ProviderType, INetworkProvider>();
    private static ChaosSocial _instance = null;

    /// <summary>
    /// Campaign id, then milestone id, mapped to the friends currently at that milestone.
    /// </summary>
    Dictionary<string, Dictionary<string, List<Account>>> _friendsByCampaignMilestone = new Dictionary<string, Dictionary<string, List<Account>>>();

    private Account[] _friends;

    /// <summary>
    /// The getter hands out a copy, or an empty array before the first GetFriends, so callers
    /// cannot alter the stored list. The setter discards the milestone cache because its groups
    /// came from the old list.
    /// </summary>
    public Account[] Friends
    {
        get
        {
            return _friends == null ? new Account[0] : (Account[])_friends.Clone();
        }
        private set
        {
            _friends = value;
            _friendsByCampaignMilestone = new Dictionary<string, Dictionary<string, List<Account>>>();
        }
    }
    
    /// <summary>
    /// Groups all friends by their current milestone in the milestone's campaign once per campaign,
    /// then answers from the cache. Example: friends A and B at m1 and C with no milestone in that
    /// campaign give {m1: [A, B]}. Asking for m1 returns a new array of A and B, asking for m2
    /// returns an empty array, and C is in no group.
    /// </summary>
    public Account[] GetFriendsByMilestone(Milestone milestone)
    {
        var campaign = milestone.Quest.Campaign;

        if (!_friendsByCampaignMilestone.ContainsKey(campaign.Id))
        {
            var friendsByMilestone = new Dictionary<string, List<Account>>();    

            foreach (var friend in Friends)
            {
                var friendCampaignMilestone = friend.PublicData.GetCurrentMilestone(campaign);
                if (friendCampaignMilestone != null)
                {
                    if (!friendsByMilestone.ContainsKey(friendCampaignMilestone.Id))
                    {
                        friendsByMilestone[friendCampaignMilestone.Id] = new List<Account>();
                    }
                    friendsByMilestone[friendCampaignMilestone.Id].Add(friend);
                }
            }
            _friendsByCampaignMilestone[campaign.Id] = friendsByMilestone;
        }

        var milestoneMap = _friendsByCampaignMilestone[campaign.Id];

        return (milestoneMap.ContainsKey(milestone.Id) ? milestoneMap[milestone.Id].ToArray() : new Account[0]);
    }

    /// <summary>
    /// Coroutine factory that HandleConflict runs after a 409; it must be set before any conflict
    /// occurs.
    /// </summary>
    Func<INetworkProvider, IEnumerator> _conflictHandler;

    /// <summary>
    /// Null until Awake has run; a later instance's Awake overwrites it.
    /// </summary>
    public static ChaosSocial Instance
    {
        get
        {
            return _instance; 
        }
    }

    public const string DEFAULT_SCOREBOARD = "honor_roll";
    /// <summary>
    /// Applied to non-default board ids before they go to the providers.
    /// </summary>
    private const string ScoreboardIdFormat = "com.fentario.dragonacademy.level.{0}";

    private ChaosSocial() { }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        _instance = this;
    }

    /// <summary>
    /// Subscribing and unsubscribing in pairs means a disabled object gets no achievement events
    /// and is never subscribed twice.
    /// </summary>
    private void OnEnable()
    {
        AchievementTracker.OnAchievementEvent += OnAchievementUpdate;
    }

    private void OnDisable()
    {
        AchievementTracker.OnAchievementEvent -= OnAchievementUpdate;
    }

    /// <summary>
    /// On resume while the FACEBOOK provider is still authenticating, waits two seconds and then
    /// passes the paused flag, false here, to that provider's focus handler.
    /// </summary>
    private IEnumerator OnApplicationPause(bool paused)
    {
        Logger.Log("OnApplicationPause: paused = " + paused);

        if (!paused && Networks.ContainsKey(ProviderType.FACEBOOK) && Networks[ProviderType.FACEBOOK].IsAuthenticating)
        {
            yield return new WaitForSeconds(2);
            ((FacebookProvider)Networks[ProviderType.FACEBOOK]).OnApplicationFocus(paused);
        }
    }

    #region Profile
    /// <summary>
    /// Foreground calls and lists under 500 go up in one request. Background lists of 500 or more
    /// are sent in sequential slices of 500, each awaited before the next. Example: 1,200
    /// background friends become requests of 500, 500 and 200.
    /// </summary>
    public IEnumerator UpdateFriends(ProviderType providerType, List<FriendEntry> friends, bool background)
    {
        if (friends == null || friends.Count == 0)
        {
            yield break;
        }

        if (!background || friends.Count < 500)
        {
            yield return WaitFor(DoUpdateFriends(providerType, friends, background));
        }
        else
        {
            var index = 0;
            while (index < friends.Count)
            {
                var friendCount = Math.Min(friends.Count - index, 500);

                yield return WaitFor(DoUpdateFriends(providerType, friends.GetRange(index, friendCount), background));

                index += friendCount;
            }
        }
    }

    /// <summary>
    /// Wraps the list in one request keyed by provider type and signed with the current account id
    /// and token, so Account.Instance must be set. Failures are only logged, so the caller's
    /// slicing loop carries on.
    /// </summary>
    private IAsyncOp DoUpdateFriends(ProviderType providerType, List<FriendEntry> friends, bool background)
    {
        var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.UpdateFriendsRequest
        {
            Background = background,
            Networks = new Dictionary<ProviderType, List<FriendEntry>>
            {
                { providerType, friends }
            }
        };

        Logger.Log("UpdateFriends with request " + Json.GetJsonString(request));

        return DragonAcademyController.AppClient.UpdateFriends(request, Account.Instance.Id, Account.Instance.AuthToken,
            response =>
            {
                Logger.Log("Update Friends Success!");
            },
            error =>
            {
                Logger.LogError("Update Friends Error: " + error.Message);
            });
    }

    /// <summary>
    /// On success, replaces Friends, which also clears the milestone cache; on error Friends keeps
    /// its old value.
    /// </summary>
    public IAsyncOp GetFriends()
    {
        return DragonAcademyController.AppClient.GetFriends(Account.Instance.Id, Account.Instance.AuthToken,
            response =>
            {
                Logger.Log("GetFriends success");
                Friends = response.Accounts;
            },
            error =>
            {
                Logger.LogError("GetFriends error: " + error.Message);
            });
    }

    /// <summary>
    /// Does nothing when the provider already has a Uid. Otherwise it initializes the provider, and
    /// logs in only if initialization produced no Uid. For providers restored from the account
    /// (isExisting), IsAuthenticated becomes whether a Uid was obtained; for new ones Authenticate
    /// decides later.
    /// </summary>
    private IEnumerator ConnectProvider(INetworkProvider p, bool isExisting = false)
    {
        if (p.Uid == null)
        {
            Logger.Log("Initialize " + p.ProviderType);
            yield return WaitFor(p.Initialize());

            if (p.Uid == null)
            {
                Logger.Log("Login " + p.ProviderType);
                yield return WaitFor(p.Login());
            }

            if (isExisting)
            {
                p.IsAuthenticated = !(p.Uid == null);
            }
        }
    }
    #endregion

    public void RefreshConnectionsInBackground()
    {
        StartCoroutine(RefreshConnections());
    }

    /// <summary>
    /// Rebuilds a provider object for each provider stored on the account and connects them all in
    /// parallel, then starts a friend refresh without waiting. RENREVEL gets its Uid from the
    /// account entry first, so ConnectProvider skips initialize and login for it. Nothing happens
    /// without an account or with no providers.
    /// </summary>
    public IEnumerator RefreshConnections()
    {
        if (Account.Instance != null)
        {
            var ops = new List<IEnumerator>();
            foreach (var entry in Account.Instance.Providers)
            {
                var prov = AddProvider(entry.Provider);
                if (entry.Provider == ProviderType.RENREVEL)
                {
                    (prov as RenrevelProvider).Uid = entry.Uid;
                }
                ops.Add(ConnectProvider(prov, true));
            }

            if (ops.Count > 0)
            {
                yield return StartAndWaitForParallelExecution(ops);

                StartCoroutine(RefreshFriends()); // fire and forget
            }
        }

        yield return null;
    }

    #region Authentication
    public void ClearNetworks()
    {
        Networks.Values.ForEach(n => n.Forget());
    }

    /// <summary>
    /// Only providers with a Uid are included, so one that failed to connect is left out of the
    /// authentication request.
    /// </summary>
    public List<ProviderEntry<FriendData>> GetProviderList()
    {
        var providerList = new List<ProviderEntry<FriendData>>();
        foreach (var keyvalue in Networks)
        {
            if (keyvalue.Value.Uid != null)
            {
                providerList.Add(keyvalue.Value.ProviderEntry);
            }
        }
        return providerList;
    }

    /// <summary>
    /// Login, create or link a provider
    /// </summary>
    /// <param name="providerType">the provider type, e.g. FACEBOOK, RENREVEL</param>
    /// <param name="upsert">create or link if true</param>
    public AsyncRoutine<AuthenticationStatus> AuthenticateWithStatus(ProviderType providerType, bool upsert = false)
    {
        return new AsyncRoutine<AuthenticationStatus>(Authenticate(providerType, upsert));
    }

    /// <summary>
    /// Yields an AuthenticationStatus once the outcome is known; after SUCCESS the enumerator keeps
    /// running to fetch the friend list.
    /// </summary>
    public IEnumerator Authenticate(ProviderType providerType, bool upsert = false)
    {
        var provider = AddProvider(providerType);

        yield return StartCoroutine(ConnectProvider(provider));
        if (provider.Uid == null)
        {
            Logger.Log("Failed to connect to " + providerType);
            yield return AuthenticationStatus.CONNECT_FAIL;
            yield break;
        }

        bool hasConflict = false;

        // Get profile
        var profileCall = provider.GetProfile();

        // A provider already listed on the account needs no server round trip.
        if (Account.Instance != null && Account.Instance.Providers.Contains(provider.ProviderEntry))
        {
            Logger.Log("Provider has already been authenticated.");
            provider.IsAuthenticated = true;
        }
        else
        {
            if (profileCall != null)
            {
                yield return WaitFor(profileCall);
            }

            // Now that we have our profile we can do an authentication
            var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest()
            {
                Upsert = upsert,
                Providers = GetProviderList()
            };

            Logger.Log("Authenticating with request = " + Json.GetJsonString(request));

            yield return WaitFor(DragonAcademyController.AppClient.Authenticate(request,
                response =>
                {
                    if (Account.Instance == null)
                    {
                        // The first successful authentication creates the account; later ones only
                        // replace its provider list.
                        Account.Init(response.Account);
                    }
                    else
                    {
                        Account.Instance.SetProviders(response.Account.Providers);
                    }
                    provider.IsAuthenticated = true;
                },
                error =>
                {
                    Logger.LogError(string.Format("Auth Failure adding {0} provider: {1}", providerType, error.Message));
                    provider.IsAuthenticated = false;
                    // A 409 makes the provider Forget and routes to the conflict handler below
                    // instead of AUTH_FAIL.
                    if (error.StatusCode == 409)
                    {
                        provider.Forget();
                        hasConflict = true;
                    }
                }));
        }

        // After a conflict without a credential switch, the flow continues to the profile and
        // friend steps.
        if (hasConflict)
        {
            yield return StartCoroutine(HandleConflict(provider));
            Logger.Log("Continuing after HandleConflict...");
            hasConflict = false;

            // if we switched Renrevel credentials, return with that status
            if (LoginController.HasSwitchedCredentials)
            {
                yield return AuthenticationStatus.CONFLICT_SWITCH;
                yield break;
            }
        }
        else if (!provider.IsAuthenticated || Account.Instance == null)
        {
            Logger.Log(string.Format("Provider {0} failed to authenticate", providerType));
            yield return AuthenticationStatus.AUTH_FAIL;
            yield break;
        }

        if (profileCall != null)
        {
            // Wait for profile to complete if we authenticated
            yield return WaitFor(profileCall);

            // FACEBOOK supplies name and picture whenever it is the provider authenticating. Other
            // providers supply them only if the account has no FACEBOOK link and their profile
            // call succeeded, so they never overwrite FACEBOOK data.
            if (provider.ProviderType == ProviderType.FACEBOOK || (Account.Instance.GetProvider(ProviderType.FACEBOOK) == null && profileCall.Success))
            {
                Account.Instance.SetDisplayName(profileCall.Response.DisplayName);
                Account.Instance.PrivateData.Picture = profileCall.Response.Picture;
            }

            if (profileCall.Success)
            {
                // background is false, so the whole list goes up in one request.
                yield return StartCoroutine(UpdateFriends(providerType, profileCall.Response.Friends, false));
            }
        }

        UpdateProviderAchievements(provider, Account.Instance.PublicData.AchievementLog);

        yield return AuthenticationStatus.SUCCESS;

        yield return WaitFor(GetFriends());
    }

    public void SetConflictHandler(Func<INetworkProvider, IEnumerator> handler)
    {
        _conflictHandler = handler;
    }

    public IEnumerator HandleConflict(INetworkProvider provider)
    {
        yield return StartCoroutine(_conflictHandler(provider));
    }

    /// <summary>
    /// Reauthenticates only providers already linked to the account; otherwise ends without
    /// yielding a status.
    /// </summary>
    public IEnumerator Refresh(ProviderType p)
    {
        Logger.Log("Refresh " + p);
        if (Account.Instance == null || Account.Instance.GetProvider(p) == null)
        {
            yield break;
        }

        yield return StartCoroutine(Authenticate(p));
    }

    /// <summary>
    /// Only FACEBOOK is refreshed: its profile updates name and picture, and its friends are
    /// uploaded in background slices.
    /// </summary>
    public IEnumerator RefreshFriends()
    {
        Logger.Log("RefreshFriends() - IsConnected = " + IsConnected(ProviderType.FACEBOOK));

        if (IsConnected(ProviderType.FACEBOOK))
        {
            var fb = Networks[ProviderType.FACEBOOK];
            var call = fb.GetProfile();
            yield return WaitFor(call);

            if (call.Success)
            {
                Account.Instance.SetDisplayName(call.Response.DisplayName);
                Account.Instance.PrivateData.Picture = call.Response.Picture;

                // Fire and forget, using same player data
                StartCoroutine(UpdateFriends(fb.ProviderType, call.Response.Friends, true));
            }
        }
    }

    public bool IsConnected(ProviderType pt)
    {
        return IsInNetworks(pt) && Networks[pt].IsAuthenticated;
    }

    public bool IsInNetworks(ProviderType pt)
    {
        return Networks.ContainsKey(pt);
    }

    /// <summary>
    /// Also requires the provider's entry on the account, so Account.Instance must be set whenever
    /// pt is connected.
    /// </summary>
    public bool IsValidProvider(ProviderType pt)
    {
        return IsConnected(pt) && Account.Instance.Providers.Contains(Networks[pt].ProviderEntry);
    }

    /// <summary>
    /// Collects every non-null provider entry, whether or not it has a Uid. With none, it creates a
    /// RENREVEL provider with a random GUID Uid, so the new account always gets at least one
    /// provider.
    /// </summary>
    public IAsyncOp CreateAccount()
    {
        var providers = new List<ProviderEntry<FriendData>>();

        foreach (var keyvalue in Networks)
        {
            if (keyvalue.Value.ProviderEntry != null)
            {
                providers.Add(keyvalue.Value.ProviderEntry);
            }
        }

        if (providers.Count == 0)
        {
            var renrevelProvider = AddProvider(ProviderType.RENREVEL) as RenrevelProvider;
            renrevelProvider.Uid = Guid.NewGuid().ToString();
            providers.Add(renrevelProvider.ProviderEntry);
        }

        return Account.New(providers);
    }

    /// <summary>
    /// Get-or-create: the factory runs at most once per type, and all callers share that instance.
    /// </summary>
    private INetworkProvider AddProvider(ProviderType providerType)
    {
        Logger.Log("AddProvider " + providerType);
        INetworkProvider existing;
        if (!Networks.TryGetValue(providerType, out existing))
        {
            Networks.Add(providerType, ProviderFactory.CreateProvider(providerType));
        }

        return Networks[providerType];
    }

    public IEnumerator InitializeProvider(ProviderType providerType)
    {
        Logger.Log("ChaosSocial.InitializeProvider " + providerType);
        var p = AddProvider(providerType);

        if (p != null)
        {
            yield return WaitFor(p.Initialize());
        }
    }
    #endregion

    #region Achievements
    /// <summary>
    /// internalBoardId defaults to publicBoardId. Non-default boards go to the app server under the
    /// internal id and to providers under the formatted public id. The default board goes only to
    /// providers, unformatted. Example: ReportScore("7", 100) sends "7" to the server and the id
    /// formatted from "7" to each provider.
    /// </summary>
    public void ReportScore(string publicBoardId, int score, string internalBoardId = null)
    {
        if (internalBoardId == null)
        {
            internalBoardId = publicBoardId;
        }

        if (internalBoardId != DEFAULT_SCOREBOARD)
        {
            DragonAcademyController.AppClient.ReportScore(internalBoardId, score);
            publicBoardId = string.Format(ScoreboardIdFormat, publicBoardId);
        }

		Logger.Log(string.Format("ChaosSocial.ReportScore() board {0} score {1}", publicBoardId, score));

        Networks.Values.ForEach(n => n.ReportScore(publicBoardId, score));
    }

    /// <summary>
    /// Forwards every achievement event to all providers, connected or not, without waiting on
    /// them.
    /// </summary>
    private void OnAchievementUpdate(AchievementEvent achievement)
    {
        Logger.Log("ChaosSocial.OnAchievementUpdate: " + Json.GetJsonString(achievement));

        // fire and forget
        Networks.Values.ForEach(n =>
        {
            n.ReportProgress(
                achievement.Spec,
                achievement.Progress,
                achievement.Unlocked);
        });
    }

    /// <summary>
    /// Replays the whole achievement log to one provider, looking up each record's spec by id.
    /// </summary>
    public void UpdateProviderAchievements(INetworkProvider provider, AchievementLog achievements)
    {
        Logger.Log("UpdateAchievements " + Json.GetJsonString(achievements));

        foreach (var record in achievements.Achievements.Values)
        {
            provider.ReportProgress(AchievementSpec.GetSpec(record.Id), record.Progress, record.Unlocked);
        }
    }

    public void ShowAchievements()
    {
        Networks.Values.ForEach(n => n.ShowAchievements());
    }

    public string Picture
    {
        get
        {
            return Account.Instance == null ? null : Account.Instance.PrivateData.Picture;
        }
    }

    /// <summary>
    /// Never returns null: an unknown type or a provider without a list gives a new empty list.
    /// </summary>
    public List<FriendEntry> GetFriendsFromProvider(ProviderType providerType)
    {
        List<FriendEntry> friends = null;

        INetworkProvider provider;
        if (Networks.TryGetValue(providerType, out provider))
        {
            friends = provider.Friends;
        }

        return friends == null ? new List<FriendEntry>() : friends;
    }

    /// <summary>
    /// Same as GetFriendsFromProvider, but reads the provider's NonAppFriends list.
    /// </summary>
    public List<FriendEntry> GetNonAppFriendsFromProvider(ProviderType providerType)
    {
        List<FriendEntry> friends = null;

        INetworkProvider provider;
        if (Networks.TryGetValue(providerType, out provider))
        {
            friends = provider.NonAppFriends;
        }

        return friends == null ? new List<FriendEntry>() : friends;
    }
    #endregion
}
