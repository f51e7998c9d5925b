/*
 * Adapts the Facebook SDK to the provider model. Each operation wraps an SDK request in a
 * ProviderCall subclass, starts it with Go, and returns it for the caller to poll while SDK
 * callbacks set Success and _isDone. Initialization uses one shared FbInitialize, which is reused
 * until an attempt finishes unsuccessfully. Login and RefreshSession both run FbLogin; the refresh
 * adds a one-second timeout and returns early when a session already exists or the network is
 * down. Identity comes from the SDK's logged-in state and is hidden through Uid after Forget until
 * the next Login.
 */
using System;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Facebook;
using System.Collections.Generic;

public partial class FacebookProvider : AuthProviderBase
{
    /// <summary>
    /// Cleared when the app regains focus and the login dialog turns out to have ended without a
    /// session.
    /// </summary>
    private bool _isConnecting;

    public FacebookProvider()
    {
        Friends = new List<FriendEntry>();
        NonAppFriends = new List<FriendEntry>();
    }

    /// <summary>
    /// Static, so the last parsed result is shared by every instance: the numeric error code as
    /// text, or OK.
    /// </summary>
    public static string StatusCode { get; set; }

    public override ProviderCall Initialize()
    {
        // A new FbInitialize is created and started only when none exists or the previous one
        // finished unsuccessfully; a pending or successful one is returned unchanged.
        if (FbInitialize.Instance == null || (FbInitialize.Instance.Done && !FbInitialize.Instance.Success))
        {
            FbInitialize.Instance = new FbInitialize();
            FbInitialize.Instance.Go();
        }
        
        return FbInitialize.Instance;
    }

    public override ProviderCall RefreshSession()
    {
        if (FB.IsLoggedIn)
        {
            // An existing session needs no SDK call, so a call that is already finished and
            // successful is returned.
            return new ProviderCall { Success = true, Done = true };
        }		
        
        if (DragonAcademyController.InternetAvailability != DragonAcademyController.NetworkStatus.ONLINE)
        {
            Logger.LogError("Network unreachable. Failing FB refresh.");
            return new ProviderCall { Success = false, Done = true };
        }
        
        // If the SDK callback has not arrived within 1000 ms of Go, Done turns true with Success
        // still false, so a slow refresh counts as a failure.
        var loginCall = new FbLogin { TimeoutMS = 1000 };
        loginCall.Go();
		return loginCall;
    }

    public override ProviderCall Login()
    {
        // Clearing HasForgotten lets Uid report the Facebook user again once this login succeeds.
        HasForgotten = false;
        var loginCall = new FbLogin();
        loginCall.Go();
        return loginCall;
    }

    public void OnApplicationFocus(bool paused)
    {
        Logger.Log("OnApplicationFocus - Regained focus: IsLoggedIn = " + FB.IsLoggedIn);
        // This is to catch the "cancel" scenario, in which the user cancels the FB login dialog,
        // in which case we need to flip the flag on whether we are currently logging in, so that
        // the Login Scene can let them get to the "back out" button.
        if (!paused && _isConnecting && !FB.IsLoggedIn)
        {
            Logger.Log("User cancelled login");
            IsAuthenticating = _isConnecting = false;
        }
    }

    private static bool ParseErrorCode(Dictionary<string, object> response)
    {
        // Returns true when the response holds a code entry, storing that code in StatusCode;
        // otherwise StatusCode becomes OK and the result is false.
        if (response.ContainsKey("code"))
        {
            StatusCode = ((int)response["code"]).ToString();
            Logger.LogError("FB API Error: code = " + StatusCode);
            return true;
        }
        StatusCode = "OK";
        return false;
    }

    public override ProfileCall GetProfile()
    {
        var getProfileCall = new FbProfileCall(this);
        getProfileCall.Go();
        return getProfileCall;
    }

    public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked)
    {
        Logger.Log("FacebookProvider.ReportProgress() unlocked = " + unlocked);
        // Only unlocked achievements are sent, and only with a live session; partial progress is
        // ignored.
        if (FB.IsLoggedIn && unlocked)
        {
            // An achievement without a story is posted to the user's achievements endpoint with a
            // URL built from spec.Id; one with a story goes through FacebookStories instead.
            if (string.IsNullOrEmpty(spec.Story))
            {
                FB.API(
                    string.Format("/{0}/achievements", FB.UserId), HttpMethod.POST,
                    delegate(FBResult response) 
                    {
                        if(!string.IsNullOrEmpty(response.Error))
                        {
                            Logger.Log("FB ReportProgress Error: " + response.Error);
                        }
                        else
                        {
                            Logger.Log("FB ReportProgress response: " + response.Text);
                            // Analytics records the publish only when the reply has no error.
                            Analytics.TrackAchievementPublished(ProviderType.FB, spec.Name);
                        }
                    },
					new Dictionary<string, string>
					{ 
						{ "achievement", string.Format("http://assets.portal-host.example/10/html/achievements/{0}.html", spec.Id) }
					}
                );
            }
            else
            {
                FacebookStories.Achieve(spec);
            }
        }
    }

    public override void ReportScore(string boardId, int score)
    {
        // Scores for any board other than honor_roll are dropped, and a failed post is only
        // logged.
        if (FB.IsLoggedIn && boardId == "honor_roll")
        {
            FB.API ("/me/scores", HttpMethod.POST, 
                delegate(FBResult response) 
                {
                    if (!string.IsNullOrEmpty(response.Error)) 
                    {
                        Logger.LogError("FB ReportScore Error: " + response.Error);
                    }
                },
				new Dictionary<string, string> { { "score", score.ToString() } }
			);
        }
    }

    private class FbInitialize : ProviderCall
    {
        /// <summary>
        /// Static and set only in the init callback, so once one FB.Init has succeeded, every later
        /// instance skips the SDK call.
        /// </summary>
        private static bool _hasInit;

        public FbInitialize()
        {
        }

        public static FbInitialize Instance { get; set; }

        public override void Go()
        {
            base.Go();

            Logger.Log(string.Format("FacebookProvider.Initialize()"));
            try
            {
                if (!_hasInit)
                {
                    FB.Init(
                        delegate
                        {
                            Logger.Log("FB init complete - IsLoggedIn() = " + FB.IsLoggedIn);
                            // Success, the static flag and completion are set together inside the
                            // SDK callback, so Done stays false until the SDK reports back.
                            Success = _hasInit = _isDone = true;
                            FB.PublishInstall(result => Logger.Log("FB.PublishInstall: " + result.Text));
                        },
                        delegate(bool isShown) { Logger.Log("Unity is shown: " + isShown); }
                    );
                }
                else
                {
                    Logger.Log("FB already initialized");
                    // Finishes at once without calling the SDK again.
                    _isDone = true;
                }
            }
            catch(Exception ex)
            {
                Logger.LogError(ex.ToString());
                // An exception finishes the call with Success false, which lets the next
                // Initialize start a fresh attempt.
                _isDone = true;
            }
        }
    }

    private class FbLogin : ProviderCall
    {
        public FbLogin()
        {

        }

        public override void Go()
        {
            base.Go();
            
            // Requests the listed permissions; OnAuthorization completes the call when the SDK
            // answers.
            FB.Login("basic_info,publish_actions", OnAuthorization);
        }

        private void OnAuthorization(FBResult result)
        {
            if(!string.IsNullOrEmpty(result.Error)) 
            {
                Logger.LogError("FB Login Error: " + result.Error);
            }
            
            // Success depends only on FB.IsLoggedIn: an error string alongside a session still
            // counts as success, and a cancelled dialog leaves Success false.
            if (FB.IsLoggedIn)
            {
                Logger.Log(string.Format("Login: token '{0}' user '{1}'", FB.AccessToken, FB.UserId));
                Success = true;
            }
            else
            {
                // CANCELLED
                Logger.Log("Login canceled by user");
            }
            
            // Set last, so pollers see Success already decided when Done turns true.
            _isDone = true;
        }
    }

    /// <summary>
    /// Null after Forget until Login clears HasForgotten, and null whenever the SDK has no session;
    /// in both cases ProviderEntry is null too.
    /// </summary>
    public override string Uid { get { return (!HasForgotten && FB.IsLoggedIn) ? FB.UserId : null; } }
    public override ProviderType ProviderType { get { return ProviderType.FB; } }
    /// <summary>
    /// Read straight from the SDK, without the HasForgotten check that Uid applies.
    /// </summary>
    public override string AuthToken { get { return FB.AccessToken; } }

    private partial class FbProfileCall : ProfileCall
    {
        private FacebookProvider _parent;
        
        public FbProfileCall(FacebookProvider parent)
        {
            _parent = parent;
        }

        public override void Go()
        {
            // A fresh response is created on every Go, so results from an earlier run are not
            // mixed in.
            Response = new ProfileResponse();

            // With a session, a single Graph request asks for the profile fields and the friend
            // list, and ProfileInformationCallback handles the reply; without one, the call
            // finishes at once with an empty response and Success false.
            if (FB.IsLoggedIn)
            {
                // Ask for some user information
                FB.API("/me?fields=id,first_name,email,picture.height(200).width(200),friends.fields(name,installed,picture.height(200).width(200))", HttpMethod.GET, ProfileInformationCallback);
            }
            else
            {
                Logger.Log("User not logged in to Facebook");
                _isDone = true;
            }
        }
    }

    public override void Forget()
    {
        base.Forget();
        // After the base reset, Uid reports null until the next Login.
        HasForgotten = true;
    }
}
