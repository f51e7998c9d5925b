/*
 * Amazon GameCircle provider. Initialize shares one static GameCircleInitialize, which waits for
 * the service's ready or not-ready event and is replaced only after it finishes unsuccessfully.
 * Login and RefreshSession both start a GameCircleLogin, which requests the local player profile
 * through event handlers and caches the result in Profile, the only source for Uid and
 * DisplayName. A static cancel flag makes later logins finish at once after a failed profile
 * request. Achievements are sent as percentage progress, scores only for the honor_roll board, and
 * GetProfile has no lookup and returns null.
 */
using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class GameCircleProvider : AuthProviderBase
{
    /// <summary>
    /// Profile cached by a successful login; while it is null, Uid and DisplayName are null and
    /// Login asks the service again.
    /// </summary>
    private AGSProfile Profile;

    public GameCircleProvider()
    {
        Logger.Log("GameCircleProvider ctor");
        Friends = new List<FriendEntry>();
        NonAppFriends = new List<FriendEntry>();
    }

    public override ProviderCall Initialize()
    {
        // A new initializer is started only when none exists or the previous one finished without
        // Success; a pending or successful one is returned unchanged.
        if (GameCircleInitialize.Instance == null || (GameCircleInitialize.Instance.Done && !GameCircleInitialize.Instance.Success))
        {
            GameCircleInitialize.Instance = new GameCircleInitialize();
            GameCircleInitialize.Instance.Go();
        }

        return GameCircleInitialize.Instance;
    }

    public override ProviderCall RefreshSession()
    {
        // A refresh is just another login, which succeeds at once if a profile is already cached.
        return Login();
    }

    public override ProviderCall Login()
    {
        HasForgotten = false;
        
        // The login call receives this provider so its handler can store the received profile in
        // Profile.
        var loginCall = new GameCircleLogin(this);
        loginCall.Go();
        return loginCall;
    }

    public override ProfileCall GetProfile()
    {
        // There is no profile lookup for this service, so callers get a null call and must handle
        // it.
        return null;
    }

    public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked)
    {
        // Progress is sent when the achievement is unlocked, or when it is incremental and has
        // positive progress; a non-incremental achievement that is not yet unlocked is skipped.
        if (unlocked || (spec.Incremental && progress > 0))
        {
            // Converts the count to a percentage of Goal: progress 3 with Goal 4 gives 75.0. The
            // division is floating point, so a Goal of 0 yields Infinity or NaN rather than an
            // exception.
            float adjprogress = (100.0f * progress) / spec.Goal;
            Logger.Log("GameCircleProvider.ReportProgress() fractional = " + adjprogress);
            AGSAchievementsClient.UpdateAchievementProgress(spec.Id, adjprogress);
        }
    }

    public override void ReportScore(string boardId, int score)
    {
        if (boardId == "honor_roll")
        {
            // Scores for any other board are dropped.
            AGSLeaderboardsClient.SubmitScore(boardId, score);
        }
    }

    public void OnReportAchievementFailed(string result)
    {
        Logger.LogError("GameCircleProvider report achievement failure: " + result);
    }

    public void OnReportAchievementFinished(string result)
    {
        Logger.Log("GameCircleProvider report achievement finished: " + result);
    }

    public override void ShowAchievements()
    {
        // Opens the service's own achievements overlay.
        AGSAchievementsClient.ShowAchievementsOverlay();
    }

    public override ProviderType ProviderType { get { return ProviderType.AMAZON; } }

    /// <summary>
    /// Both values come from the cached Profile, so they stay null until a login has received a
    /// profile.
    /// </summary>
    public override string Uid { get { return Profile != null ? Profile.playerId : null; } }
    public override string DisplayName { get { return Profile != null ? Profile.alias : null; } }

    private class GameCircleInitialize : ProviderCall
    {
        public GameCircleInitialize()
        {
        }

        public static GameCircleInitialize Instance { get; set; }

        public override void Go()
        {
            base.Go();

            Logger.Log(string.Format("GameCircleInitialize.Go()"));
            try
            {
                // If the service is already up, the call succeeds at once; otherwise both handlers
                // are subscribed before Init so they are in place when either event is raised.
                if(!AGSClient.IsServiceReady())
                {
                    AGSClient.ServiceReadyEvent += OnServiceReady;
                    AGSClient.ServiceNotReadyEvent += OnServiceNotReady;
                    AGSClient.Init(true, true, true);
                }
                else
                {
                    Logger.Log("GameCircle already initialized");
                    Success = _isDone = true;
                }
            }
            catch(Exception ex)
            {
                Logger.LogError(ex.ToString());
                // An exception ends the call with Success false, so the next Initialize builds a
                // new one.
                _isDone = true;
            }
        }

        private void OnServiceReady()
        {
            Logger.Log("GameCircleProvider.OnServiceReady()");
            Success = _isDone = true;
        }

        private void OnServiceNotReady(string error)
        {
            Logger.Log("GameCircleProvider.OnServiceNotReady() error: " + error);
            // Finishing without Success lets Initialize retry on its next call.
            _isDone = true;
        }
    }

    private class GameCircleLogin : ProviderCall
    {
        /// <summary>
        /// Static and shared by every login call: after a failed profile request, each later Go
        /// finishes at once with Success false, until a received-alias handler clears the flag.
        /// </summary>
        private static bool _hasCanceled;
        private GameCircleProvider _parent;

        public GameCircleLogin(GameCircleProvider parent)
        {
            _parent = parent; 
        }

        public override void Go()
        {
            Logger.Log("GameCircleLoginCall.Go() - hasCanceled? " + _hasCanceled);
            base.Go();

            if (!_hasCanceled)
            {
                // A cached profile means the player is already known, so no request is sent.
                if (_parent.Profile != null)
                {
                    Logger.Log("GcLoginCall.Go() - already logged in");
                    Success = _isDone = true;
                }
                else
                {
                    // This device player identifier is installation-specific and remains consistent as long
                    // as the user maintains the same unique Amazon Appstore account on the device, even if
                    // there is a change of Amazon Appstore on the device (data not wiped).
                    AGSProfilesClient.PlayerAliasReceivedEvent += (playerProfile) => {
                        // The profile is cached on the provider before the call completes, so Uid
                        // and DisplayName are ready when Done turns true.
                        _parent.Profile = playerProfile;

                        Logger.Log("Player alias: " + playerProfile.alias);
                        Logger.Log("Player identifier: " + playerProfile.playerId);

                        Success = _isDone = true;

                        _hasCanceled = false;
                    };

                    AGSProfilesClient.PlayerAliasFailedEvent += (error) => {
                        Logger.LogError("GameCircleLogin failure: " + error);
                        // Failure finishes the call and sets the static cancel flag, which makes
                        // later attempts finish immediately.
                        _isDone = _hasCanceled = true;
                    };

                    // Both handlers are attached first, so they are listening when the reply event
                    // is raised.
                    AGSProfilesClient.RequestLocalPlayerProfile();
                }
            }
            else
            {
                // An earlier failure makes this attempt finish immediately without Success.
                _isDone = true;
            }

            // Logs true while the profile request is pending, and false when Go finished
            // synchronously.
            Logger.Log("GameCircleProvider.Login() _isAuthing = " + !_isDone);
        }
    }
}
