using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using ClientSDK.Connection.Api;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

/// <summary>
/// Instantiates core application services/resources, coordinates
/// high-level application flow, and handles some global input events.
/// </summary>
public class DragonAcademyController : BaseScript
{
    public enum AppUpdateState
    {
        CURRENT,
        INSTALLED,
        UPDATED
    }

    /// <summary>
    /// Holds the time of the last pause. It is cleared at launch, so a fresh start is never treated
    /// as a resume.
    /// </summary>
    private const string PAUSE_KEY = "daPauseKey";

    public bool Reset = false;

    public BuildConfig.BuildEnvironment Environment;
    public string ApiPath;
    public int AppId;
    public string AccessId;
    public string SecretId;

    public bool AutoPlay;
    public bool ScreenshotMode;

    public int DataVersion;

    public string WebPlayerVersion;
    
    private BuildConfig.ConfigEntry _buildConfig;
    private ServicesConfig _serverConfig;

    public static int BuildDataVersion;
    
    private string _platform;
    private static DragonAcademyController s_instance = null;
    /// <summary>
    /// Time of the last handled back key, used for the 500 ms debounce in Update.
    /// </summary>
    private DateTime _lastPress = DateTime.Now;

    public static AppUpdateState AppState { get; private set; }
    public static IAPInterface.AppStore AppStore { get; set; }
    public static ProviderType PlatformSocialProvider { get; set; }

    public static string CanvasUrl { get; set; }
    public static Dictionary<string, string> CanvasUrlParams { get; set; }

    public static string UserAgent { get; set; }

    public enum ConfigMode
    {
        EDITOR,
        QUEST,
        PLAYTHROUGH
    }

    public static ConfigMode Mode { get; set; }

    public static AchievementTracker AchievementTracker { get; set; }

    private static DragonConfig _dragonConfig = new DragonConfig();
    public static DragonConfig DragonConfig { get { return _dragonConfig; } set { _dragonConfig = value; } }

    /// <summary>
    /// Provides the Unity layer the ability to make web API requests.
    /// </summary>
    public static DAConnection APIConnection {
        get;
        private set;
    }

    /// <summary>
    /// Provides normalized API calls to be issued by the DA game client.
    /// </summary>
    public static DAAppClient AppClient {
        get;
        private set;
    }

    /// <summary>
    /// Provides score configuration loaded by the app.
    /// </summary>
    public static ScoreConfig ScoreConfig { get; set; }

    /// <summary>
    /// Keep track of internet availability.
    /// </summary>
    public enum NetworkStatus
    {
        UNKNOWN,
        OFFLINE,
        ONLINE
    }

    /// <summary>
    /// Is the device currently connected to the internet?
    /// </summary>
    public static NetworkStatus InternetAvailability { get; private set; }

    public static bool LocalAccountAtStartup { get; private set; }
    public static bool IsAutoPlayEnabled { get; private set; }
    public static bool IsScreenshotMode { get; private set; }
    public static ChaosBuildSettings BuildSettings { get; private set; }

    /// <summary>
    /// Instance accessor to make it easier to grab script references.
    /// </summary>
    public static DragonAcademyController Instance {
        get { return s_instance; }
    }

    /// <summary>
    /// Called before the first update to set up instance variables.
    /// </summary>
    public void Awake()
    {
        // Set first so that code run later in this Awake can reach Instance.
        s_instance = this;

        Application.targetFrameRate = 30;
        IsAutoPlayEnabled = AutoPlay;
        IsScreenshotMode = ScreenshotMode;
        BuildDataVersion = DataVersion;

        TextAsset settingsTxt = (TextAsset)Resources.Load("Config/ChaosBuildSettings", typeof(TextAsset));
        if (settingsTxt != null)
        {
            BuildSettings = Json.GetObjectFromJson<ChaosBuildSettings>(settingsTxt.text);
        }
        else
        {
            // Without the settings file, "undefined" is the version stored as installed and sent
            // to analytics.
            BuildSettings = new ChaosBuildSettings() { BuildVersion = "undefined" };
        }

        InternetAvailability = NetworkStatus.UNKNOWN;
        // Updates on iOS/Android if network status seems to have changed
        // will attempt to downlaod media
        ReachabilityManager.NetworkStatusUpdated += OnNetworkStatusUpdated;

        // Note: must format string with the 'Z', even though it does impmement IFormattable, because unity is dumb.
        Debug.Log(string.Format("{0:s}Z", DateTime.Now));

        // Do not destroy this controller
        UnityEngine.Object.DontDestroyOnLoad(gameObject);

        Debug.Log("Screen Width: " + Screen.width);
        Debug.Log("Screen Height: " + Screen.height);

        _platform = Application.platform.ToString();

        // The environment must be set before ActiveConfig is read. That config supplies the
        // encryption key, the API server and the analytics ids used below.
        BuildConfig.ActiveEnvironment = Environment;
        _buildConfig = BuildConfig.ActiveConfig;

        Crypto.Init(_buildConfig.EncryptionKey);

        Logger.AssignLogger(Debug.Log, Debug.LogWarning, Debug.LogError, Debug.LogException);

        // Release builds log nothing unless the verbose logging admin flag is set.
        if (!Debug.isDebugBuild && !AdminFlags.IsSet("adminFlagVerboseLogging"))
        {
            Logger.DisableLogger();
        }

        _serverConfig = new ServicesConfig(
            _buildConfig.ApiServer,
            ApiPath,
            AppId,
            AccessId,
            SecretId,
            false,
            _platform
            );
        _serverConfig.AppName = "DragonAcademy"; // not configurable
        _serverConfig.AppBuildId = BuildSettings.BuildVersion;

        // Needs _serverConfig built above and a DAConnection on this same object.
        InitServerConnection();

        Analytics.Init(
            AppId,
            BuildSettings.BuildVersion,
            _buildConfig.MixpanelId,
            _buildConfig.MetricsUrl,
            _buildConfig.MobileAppTrackingAdvertiserId,
            _buildConfig.MobileAppTrackingConversionKey);

        // Runs after Analytics.Init because it sets a persistent analytics property.
        DetermineAppStore();

        // INSTALLED when no version is stored and UPDATED when the stored version differs. The
        // stored value is overwritten, so each install or update is reported once.
        AppState = AppUpdateState.CURRENT;
        if (PlayerPrefs.HasKey("installed"))
        {
            string existingVersion = PlayerPrefs.GetString("installed");
            if (!existingVersion.Equals(BuildSettings.BuildVersion))
            {
                PlayerPrefs.SetString("installed", BuildSettings.BuildVersion);
                PlayerPrefs.Save();
                Analytics.TrackUpdate(existingVersion);

                AppState = AppUpdateState.UPDATED;
            }
        }
        else
        {
            PlayerPrefs.SetString("installed", BuildSettings.BuildVersion);
            PlayerPrefs.Save();
            Analytics.TrackInstall();

            AppState = AppUpdateState.INSTALLED;
        }

        LocalAccountAtStartup = Account.HasLocalAccount();
        LocalStorage.Instance.DeleteKey(PAUSE_KEY);

        TrackNotifications();
    }

    public void Start()
    {
        Analytics.TrackBootup();
        Analytics.FlushEvents(4); // FlushRule.STARTUP

        // Only Amazon builds initialise a platform social provider at startup.
        if (PlatformSocialProvider == ProviderType.Amazon)
        {
            StartCoroutine(ChaosSocial.Instance.InitializeProvider(PlatformSocialProvider));
        }
    }

    private void InitServerConnection()
    {
        APIConnection = GetComponent<DAConnection>();
        APIConnection.Config = _serverConfig;

        AppClient = new DAAppClient(APIConnection);
    }

    private void OnNetworkStatusUpdated(ReachabilityManager.NetworkStatus status)
    {
        Logger.Log("Analytics.OnNetworkStatusUpdated " + status.InternetActive.ToString());
        // Stays UNKNOWN until the first reachability event, so checks for OFFLINE pass until then.
        InternetAvailability = status.InternetActive ? NetworkStatus.ONLINE : NetworkStatus.OFFLINE;

        if (InternetAvailability == NetworkStatus.ONLINE)
        {
            ExternalMapUtils.Instance.DownloadMaps();
        }
    }

    /// <summary>
    /// Figures out which app store we are currently running on and tags all future analytics with
    /// that property.
    /// </summary>
    private void DetermineAppStore()
    {
        IAPInterface.AppStore appStore = IAPInterface.AppStore.NONE;
        ProviderType providerType = ProviderType.None;

        // Every build that is not an Amazon build reports APPLE and has no platform social
        // provider.
        appStore = BuildSettings.IsAmazonBuild ? IAPInterface.AppStore.AMAZON : IAPInterface.AppStore.APPLE;
        providerType = BuildSettings.IsAmazonBuild ? ProviderType.Amazon : ProviderType.None;

        Logger.LogWarning("App Store is: " + appStore.ToString());
        AppStore = appStore;
        PlatformSocialProvider = providerType;
        Analytics.SetPersistentProp("app_store", appStore.ToString().ToLower());
    }

    /// <summary>
    /// Detect pause and unpause events so we can reprompt the player to connect to his
    /// facebook account in the splash screen.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        // Runs on both pause and resume.
        ScheduleNotifications();

        if (!paused)
        {
            TrackNotifications();

            if (LocalStorage.Instance.HasKey(PAUSE_KEY))
            {
                string pauseDateStr = LocalStorage.Instance.LoadString(PAUSE_KEY, null);
                DateTime pauseDate = DateTime.Parse(pauseDateStr);
                // Acts only on a pause time in the past. After more than an hour away, the current
                // scene is reloaded (except Game), friends are refreshed and the key is cleared.
                // Shorter pauses keep the key until the next pause overwrites it.
                if (DateTime.Compare(pauseDate, System.DateTime.Now) == -1)
                {
                    if (System.DateTime.Now.Subtract(pauseDate).TotalHours > 1)
                    {
                        if (Application.loadedLevelName != "Game")
                        {
                            SceneTransition.LoadLevel(Application.loadedLevelName, false, true);
                        }
                        StartCoroutine(ChaosSocial.Instance.RefreshFriends());
                        LocalStorage.Instance.DeleteKey(PAUSE_KEY);
                    }
                }
            }
        }
        else
        {
            LocalStorage.Instance.StoreString(PAUSE_KEY, DateTime.Now.ToString());
        }
    }

    private void TrackNotifications()
    {
        //track the last notification opened so we can mark it as lastSeen in analytics
        List<string> sentNotifications = LocalNotificationRegistry.GetSentNotifications();
        // An empty list leaves the last notification in analytics unchanged.
        if (sentNotifications.Count > 0)
        {
            string lastHumanId = sentNotifications[sentNotifications.Count - 1]; //last added
            Analytics.LastNotification = lastHumanId;                            //shows up in analytics
        }
    }

    private void ScheduleNotifications()
    {
        if (Account.Instance != null)
        {
            // Accounts at least 7 days old get recapture and daily notifications; from 14 days
            // they also get biweekly ones.
            if (System.DateTime.Now.Subtract(Account.Instance.CreatedAt).TotalDays >= 7)
            {
                LocalNotificationRegistry.ScheduleRecaptures();
                LocalNotificationRegistry.ScheduleDaily();
            }

            if (System.DateTime.Now.Subtract(Account.Instance.CreatedAt).TotalDays >= 14)
            {
                LocalNotificationRegistry.ScheduleBiWeekly();
            }
        }
    }

    /// <summary>
    /// Called from Unity when Unity sends us back the original parameters it used to load the Unity webplayer. This is useful when running our game
    /// in facebook were we need the undecoded original URL that was passed to the Unity webplayer.
    /// </summary>
    /// <param name="sessionJson">an inline json object (not quoted) of the parameters given to Unity.</param>
    public void OnInvokingParamsResponse(string sessionJson)
    {
        if (string.IsNullOrEmpty(sessionJson))
        {
            return;
        }

        Dictionary<string, string> session = Json.GetObjectFromJson<Dictionary<string, string>>(sessionJson);

        // Input that does not parse to a dictionary is ignored.
        if (session == null)
        {
            return;
        }

        // @link http://fbdevwiki.com/wiki/Unity_Web_Player_Technical_Notes
        if (session.ContainsKey("url"))
        {
            CanvasUrl = session["url"];
        }

        // Provide a parsed out collection of the query/hash parameters to any other users
        CanvasUrlParams = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(CanvasUrl))
        {
            int queryIndex = CanvasUrl.IndexOf("?");
            if (queryIndex > -1)
            {
                string queryString = CanvasUrl.Substring(queryIndex + 1);
                if (!string.IsNullOrEmpty(queryString))
                {
                    CanvasUrlParams = WebUtils.ParseQueryString(queryString);
                }
            }
        }

        if (session.ContainsKey("user-agent"))
        {
            UserAgent = session["user-agent"];
        }
    }

    public IEnumerator AuthenticateFacebook()
    {
        // Read before authenticating, so the reward goes only to a first-time connection.
        bool fbAlreadyInNetworks = ChaosSocial.Instance.IsInNetworks(ProviderType.Facebook);

        yield return StartCoroutine(ChaosSocial.Instance.Authenticate(ProviderType.Facebook, false));

        // Verify that the user has connected to Facebook and is at above the minimum required requirement for the bonus reward.
        Quest unlockedQuest = QuestUtils.GetLastUnlockedQuest("main");
        // Grant user FB connect offer if just connected
        if (unlockedQuest.QuestIndex >= WebUtils.EARLIEST_FB_REWARD_QUEST &&
            ChaosSocial.Instance.IsConnected(ProviderType.Facebook) &&
            !fbAlreadyInNetworks)
        {
            LocalStorage.Instance.StoreInt(WebUtils.GRANTED_FB_OFFER, 1);
            
            OfferConfig fbSignUpOffer = DataCache.Find<OfferConfig>("fb_connect"); 
            fbSignUpOffer.ApplyReward();

            StartCoroutine(AccountManager.Instance.Save());
        }
    }

    /// <summary>
    /// Handles the Android back key: closes the open dialog, quits from the first screens,
    /// asks before leaving a game, or returns to the login screen.
    /// </summary>
    public void Update()
    {
        // GetKey stays true every frame while the key is held; the 500 ms gap stops one press from
        // acting repeatedly.
        if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape))
        {
            if ((DateTime.Now - _lastPress).TotalMilliseconds < 500)
            {
                return;
            }
            _lastPress = DateTime.Now;

            if (UIScript.CurrentDialog != null && UIScript.CurrentDialog.gameObject != null)
            {
                UIScript.CurrentDialog.BackButtonPressed();
            }
            else if (Application.loadedLevelName == "Login" || Application.loadedLevelName == "Splash")
            {
                Application.Quit();
            }
            else if (Application.loadedLevelName == "Game")
            {
                GameController controller = FindObjectOfType(typeof(GameController)) as GameController;
                if (controller != null)
                {
                    // While a booster is selected, the back key does nothing in a game.
                    if (!GameController.BOOSTER_SELECTED)
                    {
                        StartCoroutine(DialogManager.Instance.ShowExitConfirmation(controller));
                    }
                }
            }
            else
            {
                SceneTransition.LoadLevel("Login", false, false);
            }
        }
    }
}
