/*
 * Records game analytics events and forwards them in batches to the Metrics and MixPanel clients,
 * and also reports installs, updates, registrations and purchases to MobileAppTracking. Init must
 * run first: it loads or creates ids, configures the clients, fills the shared persistent
 * properties and loads the saved queue, and EnqueueEvent drops events while that queue is null.
 * StoreEventQueue saves the queue to LocalStorage as gzip-compressed JSON, so unsent events
 * survive a restart. The instance set in Awake flushes on pause, resume and quit, and static
 * session fields measure foreground time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using System.Net;

public partial class Analytics : MonoBehaviour
{
	/// <summary>
	/// Upper bound on how many queued events one Flush call hands off, so FlushEvents(3) moves at
	/// most 30 events.
	/// </summary>
	private const int BATCH_SIZE = 10;

	/// <summary>
	/// LocalStorage keys; the queue key holds the gzip-compressed JSON string written by
	/// StoreEventQueue and read back by LoadEventQueue.
	/// </summary>
	private static readonly string TRACKING_ID_KEY = "Analytics.TrackingId";
	private static readonly string DEVICE_ID_KEY = "Analytics.DeviceId";
	private static readonly string EVENT_QUEUE_KEY = "Analytics.EventQueue";

	/// <summary>
	/// Assigned in Awake; FlushEvents does nothing while this is null, because Flush needs a
	/// MonoBehaviour to start the client flush coroutines.
	/// </summary>
	private static Analytics _instance;
	/// <summary>
	/// Null until Init calls LoadEventQueue; while null, EnqueueEvent returns without adding
	/// anything and Flush returns early.
	/// </summary>
	private static EventQueue _queue;
	/// <summary>
	/// Makes TrackAppReady report app_ready at most once per process run.
	/// </summary>
	private static bool _appReadyTracked = false;

	/// <summary>
	/// Loaded or generated in Init, and replaced by the account's stored tracking id in the
	/// returning-login branches of TrackLogin.
	/// </summary>
	private static string _trackingId;
	private static string _deviceId;
	/// <summary>
	/// Shared property bag; SetPersistentProp overwrites an existing key. A TrackedEvent stores
	/// only the IncludePersistentProps flag, not these values.
	/// </summary>
	private static Dictionary<string, object> _persistentProps = new Dictionary<string, object>();

	// backlist for events that we don't want to stream to mixpanel
	private static readonly string[] MIXPANEL_EXCLUSION_LIST = {
		"error", "level_started", "quest_view", "tutorial_dialog_view",
	};

	/// <summary>
	/// Set to true only in TrackLogin; until then EndSession returns without recording
	/// session_ended.
	/// </summary>
	private static bool _isLoggedIn = false;
	/// <summary>
	/// Accumulated foreground time from completed stretches, in UnixTimestamp.Now units;
	/// SuspendSession adds to it and StartSession resets it to 0.
	/// </summary>
	private static int _sessionLength = 0;
	/// <summary>
	/// Time of the last pause; 0 means no pause yet, which ResumeSession uses to skip the idle
	/// check.
	/// </summary>
	private static int _idleTimestamp = 0;
	/// <summary>
	/// Start of the current foreground stretch; SessionLength measures from here.
	/// </summary>
	private static int _resumeTimestamp = 0;

    /// <summary>
    /// The part of SystemInfo.deviceModel before the first comma, set in Init.
    /// </summary>
    public static string DeviceModel {get; private set;}

    public static void Init(int appId, string appVersion,
        string mixPanelToken, string metricsUrl, string matAdvertiserId, string matConversionKey)
    {
		// Each step logs a warning so the Unity log shows how far initialization got if a later
		// step throws.
		Logger.LogWarning("Analytics.Init");

		// A missing or empty stored value leads to a fresh GUID that is written back immediately,
		// so later runs reuse the same id.
		_trackingId = LocalStorage.Instance.LoadString(TRACKING_ID_KEY, null);
		if(string.IsNullOrEmpty(_trackingId))
		{
			_trackingId = UniqueId();
			LocalStorage.Instance.StoreString(TRACKING_ID_KEY, _trackingId);
		}
		Logger.LogWarning("Tracking Id Complete");

		// Same load-or-create rule as the tracking id, under its own key.
		_deviceId = LocalStorage.Instance.LoadString(DEVICE_ID_KEY, null);
		if(string.IsNullOrEmpty(_deviceId))
		{
			_deviceId = UniqueId();
			LocalStorage.Instance.StoreString(DEVICE_ID_KEY, _deviceId);
		}
		Logger.LogWarning("Device Id Complete");

        InitMetrics(metricsUrl, appId);
		Logger.LogWarning("Metrics Initialized");

		InitMixPanel(mixPanelToken);
		Logger.LogWarning("MixPanel Initialized");

		InitMobileAppTracking(matAdvertiserId, matConversionKey);
		Logger.LogWarning("MAT Initialized");

		// A fresh GUID on every Init, so it differs per launch while the tracking and device ids
		// stay stable.
		SetPersistentProp("bootup_id", UniqueId());
		SetPersistentProp("app_version", appVersion);
		// For a model string like "ModelX,3" this gives device_model "ModelX" and
		// device_model_version "3"; without a comma only device_model is set.
		string[] device = SystemInfo.deviceModel.Split(',');
        DeviceModel = device[0];
		SetPersistentProp("device_model", DeviceModel);
		if(device.Length > 1)
		{
			SetPersistentProp("device_model_version", device[1]);
		}
		SetPersistentProp("device_type", SystemInfo.deviceType.ToString());
		SetPersistentProp("operating_system", SystemInfo.operatingSystem);
		SetPersistentProp("language", Application.systemLanguage.ToString());
		SetPersistentProp("runtime_platform", Application.platform.ToString());
		Logger.LogWarning("Set Persistent Props");

		// Restores whatever queue StoreEventQueue last wrote, or starts and stores an empty one.
		_queue = LoadEventQueue();
		Logger.LogWarning("Loaded Event Queue");

		// From here Unity passes log messages to LogCallback, which turns errors and exceptions
		// into "error" events.
		Application.RegisterLogCallback(LogCallback);
		Logger.LogWarning("Registered Log Callback");
	}

	private static void InitMobileAppTracking(string advertiserId, string conversionKey)
	{
		MobileAppTracking.Init(advertiserId, conversionKey);
	}

	/// <summary>
	/// An empty metricsUrl leaves Metrics.APIUrl as it was; AppId and Enabled are set in every
	/// case.
	/// </summary>
	private static void InitMetrics(string metricsUrl, int appId)
	{
		if(!string.IsNullOrEmpty(metricsUrl))
		{
			ClientSDK.Utils.Metrics.APIUrl = metricsUrl;
		}
		ClientSDK.Utils.Metrics.AppId = appId;
		ClientSDK.Utils.Metrics.Enabled = true;
	}

	/// <summary>
	/// SamplingRate is reset to 1 here on every call, so a value set before Init is overwritten.
	/// The bucket is Abs(hash) % 100, a value from 0 to 99, and MixPanel stays enabled only when
	/// the bucket is below SamplingRate: with 1, a hash of 1234 gives bucket 34 and disables it,
	/// and only bucket 0 keeps it on. The hash comes from SystemInfo.deviceUniqueIdentifier, not
	/// from _deviceId.
	/// </summary>
	private static void InitMixPanel(string token)
	{
		// Check based on the sampling rate if we should send data to MixPanel
		MixPanel.Token = token;

		// Initially activate mixpanel
		MixPanel.Enabled = true;

		// Calculate the sampling rate
		SamplingRate = 1;

		// We want to sample for a device the same way on every runtime, so let's
		// use a hash that is the same every runtime
		string deviceId = SystemInfo.deviceUniqueIdentifier;

		// We want a number between 0 and 100, just call get hash codes directlty and map that into a set
		// Make it a positive number
		int runtimeHashCode = Math.Abs(deviceId.GetHashCode()) % 100;

		// Only keep mixpanel enabled for devices within the sampling rate
		MixPanel.Enabled = runtimeHashCode < SamplingRate;
	}

	/// <summary>
	/// Removing a key that is not present changes nothing.
	/// </summary>
	public static void DeletePersistentProp(string key)
	{
		_persistentProps.Remove(key);
	}

	public static void SetPersistentProp(string key, object value)
	{
		_persistentProps[key] = value;
	}

	/// <summary>
	/// Returns null for an absent key, because TryGetValue leaves the out value at its default.
	/// </summary>
	public static object GetPersistentProp(string key)
	{
		object value;
		_persistentProps.TryGetValue(key, out value);
		return value;
	}

	/// <summary>
	/// Threshold compared against the 0 to 99 bucket in InitMixPanel; 100 would enable MixPanel on
	/// every device.
	/// </summary>
	public static int SamplingRate {get; set;}

	public static string UniqueId()
	{
		return Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Write-only; the value is stored as a persistent prop, and a null value throws from ToString.
	/// </summary>
	public static string LastNotificationClicked {
		set { SetPersistentProp("last_notification_clicked", value.ToString()); }
	}

	public static string LastNotification {
		set { SetPersistentProp("last_notification", value.ToString()); }
	}

	/// <summary>
	/// Set in TrackLogin from the account creation time, converted to UTC.
	/// </summary>
	public static DateTime RegistrationDate {get; private set;}

	public static Milestone ActiveMilestone {get; set;}

	public static string GameId {get; set;}

	/// <summary>
	/// Stores the enum name as the config_mode persistent prop.
	/// </summary>
	public static DragonAcademyController.ConfigMode ConfigMode {
		set { SetPersistentProp("config_mode", value.ToString()); }
	}

	/// <summary>
	/// Registered with Unity in Init. Only Error and Exception entries produce an "error" event;
	/// warnings and plain logs are ignored. Output goes through Console rather than Debug, so these
	/// writes do not pass back into this callback, and the catch keeps a tracking failure from
	/// escaping the log handler.
	/// </summary>
	public static void LogCallback(string logString, string stackTrace, LogType type)
	{
		try
		{
			if(type == LogType.Error || type == LogType.Exception)
			{
				Console.WriteLine(logString);
				Console.WriteLine(stackTrace);
				Dictionary<string, object> properties = new Dictionary<string, object>();
				properties["message"] = logString;
				properties["stack_trace"] = stackTrace;
				// Gives "error" or "exception".
				properties["type"] = type.ToString().ToLower();
				Track("error", properties);
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("Analytics LogCallback Exception: " + e);
		}
	}

	/// <summary>
	/// Accumulated time plus the current stretch: with 120 accumulated, a resume at 1000 and now
	/// 1045, this returns 165.
	/// </summary>
	protected static int SessionLength
	{
		get
		{
			return _sessionLength + (UnixTimestamp.Now - _resumeTimestamp);
		}
	}

	/// <summary>
	/// Unity calls this on backgrounding and on return. Pausing folds the current stretch into
	/// _sessionLength before flushing. Resuming runs ResumeSession first, so any session rollover
	/// happens before the flush.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SuspendSession();
			Flush();
		}
		else
		{
			ResumeSession();
			Flush();
		}
	}

	/// <summary>
	/// EndSession records nothing unless the user has logged in; Flush hands off at most one batch.
	/// </summary>
	public void OnApplicationQuit()
	{
		EndSession(SessionLength);
		Flush();
	}

	/// <summary>
	/// Resets the session clock and sets a new session_id persistent prop for the events that
	/// follow. Called from TrackLogin and from ResumeSession after an idle gap.
	/// </summary>
	public static void StartSession()
	{
		_sessionLength = 0;
		_resumeTimestamp = UnixTimestamp.Now;
		SetPersistentProp("session_id", UniqueId());
		Track("session");
	}

	/// <summary>
	/// The caller supplies the length, normally SessionLength.
	/// </summary>
	public static void EndSession(int elapsed)
	{
		if (!_isLoggedIn)
		{
			return;
		}
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("session_length", elapsed);
		Track("session_ended", properties, true);
	}

	/// <summary>
	/// Example: resumed at 1000 and paused at 1060 adds 60 to _sessionLength and sets
	/// _idleTimestamp to 1060.
	/// </summary>
	private void SuspendSession()
	{
		_sessionLength += UnixTimestamp.Now - _resumeTimestamp;
		_idleTimestamp = UnixTimestamp.Now;
	}

	/// <summary>
	/// _resumeTimestamp is set before the idle check, so a SessionLength read during EndSession
	/// adds nothing for the idle gap. Example: paused at 1060 and resumed at 1100 gives a 40-unit
	/// gap, which is over 30, so the old session ends and a new one starts; a resume at 1080 (gap
	/// 20) keeps the same session.
	/// </summary>
	public static void ResumeSession()
	{
		_resumeTimestamp = UnixTimestamp.Now;
		// arbitrary 30 second timeout for the session to be considered idle
		if(_idleTimestamp > 0 && UnixTimestamp.Now - _idleTimestamp > 30)
		{
			// Check if the user has not yet logged in. If the user has never
			// logged in, no session should be producted.
			if (_isLoggedIn)
			{
				EndSession(SessionLength);
			}
			// Runs on every idle resume whether or not the user is logged in, resetting the clock
			// and issuing a new session_id.
			StartSession();
		}
	}

	/// <summary>
	/// Shorthand for an event with no properties that includes persistent props.
	/// </summary>
	public static void Track(string eventName)
	{
		Track(eventName, null, true);
	}

	public static void TrackInstall()
	{
		Track("install");
		// The install is also reported to MobileAppTracking, beside the "install" event.
		MobileAppTracking.TrackInstall();
	}

	public static void TrackUpdate(string previousVersion)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["previous_app_version"] = previousVersion;
		Track("update", properties);
		MobileAppTracking.TrackUpdate();
	}

	public static void TrackBootup()
	{
		Track("bootup");
	}

	public static void TrackAppLaunched()
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		// Seconds since the app started, read when the event is built.
		properties["elapsed_time"] = Time.realtimeSinceStartup;
		Track("app_launched", properties);
	}

	/// <summary>
	/// Later calls return at once, so only the first call records app_ready.
	/// </summary>
	public static void TrackAppReady()
	{
		if(_appReadyTracked)
		{
			return;
		}
		_appReadyTracked = true;

		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["elapsed_time"] = Time.realtimeSinceStartup;
		// The scene that is loaded when app_ready is first recorded.
		properties["scene"] = Application.loadedLevelName;
		Track("app_ready", properties);
	}

	public static void TrackView(string screen)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["screen"] = screen;
		Track("view", properties);
	}

	public static void TrackView(string screen, string response)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["screen"] = screen;
		properties["response"] = response;
		Track("view", properties);
	}

	public static void TrackBoardGuideView(string dialogName, int dialogIndex)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["name"] = dialogName;
		properties["index"] = dialogIndex;
		Track("tutorial_dialog_view", properties);
	}

	public static void TrackMapGuideView(string dialogName)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["name"] = dialogName;
		Track("map_dialog_view", properties);
	}

	public static void TrackClick(string action)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["action"] = action;
		Track("click", properties);
	}

	public static void TrackAskForDiplomas(string diplomaType)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		// Reuses the generic "click" event, with a fixed action value to tell it apart.
		properties["action"] = "ask_for_diplomas";
		properties["diploma_type"] = diplomaType;
		Track("click", properties);
	}

	/// <summary>
	/// product must be non-null because its members are read directly; bonus is optional and adds
	/// the bonus_* keys only when present. price_usd comes from the tier table and is 0 for an
	/// unknown tier.
	/// </summary>
	private static void AddProductProperties(Dictionary<string, object> eventParams, Product product, Product bonus)
	{
		eventParams["product_id"] = product.Id;
		eventParams["product_type"] = product.ProductId.ToString().ToLower();
		eventParams["product_name"] = product.Name;
		eventParams["price_tier"] = product.PriceTier;
		eventParams["price_usd"] = GetProductPrice(product);
		if(bonus != null)
		{
			eventParams["bonus_product_id"] = bonus.Id;
			eventParams["bonus_product_type"] = bonus.ProductId.ToString().ToLower();
			eventParams["bonus_product_name"] = bonus.Name;
		}
	}

	public static void TrackCompleteCampaign(string campaignId)
	{
	    Dictionary<string, object> properties = new Dictionary<string, object>();
	    properties["screen"] = "completed_campaign";
	    properties["campaign_id"] = campaignId;
	    Track("view", properties);
	}

	public static void TrackPurchaseCompleted(Product product, Product bonus, HttpStatusCode statusCode)
	{
		// Adds the purchase to the account's purchase log and saves the account locally before
		// anything is tracked.
		Account.Instance.PrivateData.PurchaseLog.AddPurchase(DragonAcademyController.AppStore, product.ProductId);
		Account.SaveLocal();

		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddProductProperties(properties, product, bonus);
		properties["server_status_code"] = (int)statusCode;
		Track("purchase_completed", properties, true);

		// Example: a PriceTier of 5 reports 4.99 to MobileAppTracking.
		float value = GetProductPrice(product);
		MobileAppTracking.TrackPurchase(value);
	}

	public static void TrackIAPCompleted(Product product, Product bonus)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddProductProperties(properties, product, bonus);
		Track("iap_completed", properties);
	}

	public static void TrackIAPFailed(Product product, Product bonus, string error)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddProductProperties(properties, product, bonus);
		properties["error"] = error;
		Track("iap_failed", properties);
	}

	public static void TrackPurchaseFailed(Product product, Product bonus, HttpStatusCode statusCode)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddProductProperties(properties, product, bonus);
		properties["server_status_code"] = (int)statusCode;
		Track("purchase_failed", properties, true);
	}

	public static void TrackRedeemCompleted(Product product, Product bonus, bool timeout)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddProductProperties(properties, product, bonus);
		properties["timeout"] = timeout;
		Track("redeem_completed", properties, true);
	}

	/// <summary>
	/// An attempts value of -1 means the "attempts" key is left out.
	/// </summary>
	public static void TrackPurchaseOffered(Product product, Product bonus, bool accepted, int attempts = -1)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddProductProperties(properties, product, bonus);
		properties["accepted"] = accepted;
		if (attempts != -1)
		{
			properties["attempts"] = attempts;
		}
		Track("purchase_offered", properties);
	}

	public static void TrackBoosterUsed(BoosterType type)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["booster_type"] = type.ToString().ToLower();
		Track("booster_used", properties);
	}

	public static void TrackDragonPowerUsed()
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		Track("dragon_power_used", properties);
	}

	public static void TrackViralRequestSend(ProviderType network, string category, int recipientCount)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["network"] = network.ToString().ToLower();
		properties["channel"] = "request";
		properties["category"] = category;
		// Stored as a string, unlike the numeric counts elsewhere.
		properties["recipient_count"] = recipientCount.ToString();
		Track("viral_send", properties);
	}

	public static void TrackViralRequestAccept(ProviderType network, string category, string senderId)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["network"] = network.ToString().ToLower();
		properties["channel"] = "request";
		properties["category"] = category;
		properties["sender_id"] = senderId;
		Track("viral_accept", properties);
	}

	public static void TrackAchievementPublished(ProviderType network, string category)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["network"] = network.ToString().ToLower();
		properties["channel"] = "achievement";
		properties["category"] = category;
		Track("achievement_published", properties);
	}

	public static void TrackNotificationClicked(LocalNotificationRegistry.LocalNotifications notif)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		// Uses the enum name as is, without lowercasing.
		properties["category"] = notif.ToString();
		Track("push_click", properties);
	}

	/// <summary>
	/// Builds the level_started properties from enum names lowercased into keys. Example: one GOO
	/// objective with target 12 and current 0 writes goo_target 12, goo_cleared 0 and goo_objective
	/// true. A repeated feature or type overwrites the earlier entry's keys.
	/// </summary>
	public static void AddLevelStartProperties(Dictionary<string, object> properties, PlayerConfig playerConfig,
		Objectives objectives, Constraints constraints, MilestoneResult milestoneHistory)
	{
		DragonData dragon = playerConfig.DragonData;
		properties["dragon_id"] = dragon.DragonId;
		properties["dragon_level"] = dragon.Level;
		properties["dragon_age"] = dragon.Age;
		if(playerConfig.StartBoosters != null)
		{
			foreach(BoosterType boosterType in playerConfig.StartBoosters)
			{
				// Only boosters that are enabled get a key; absent boosters have no key rather
				// than 0.
				properties["booster_" + boosterType.ToString().ToLower() + "_enabled"] = 1;
			}
		}
		bool hasGooObjective = false;
		if(objectives.HasCellFeatureObjectives)
		{
			foreach(CellFeatureObjective cellFeatureObjective in objectives.CellFeatureObjectives)
			{
				if(cellFeatureObjective.Feature == CellFeature.GOO)
				{
					hasGooObjective = true;
				}
				properties[cellFeatureObjective.Feature.ToString().ToLower() + "_target"] = cellFeatureObjective.Target;
				properties[cellFeatureObjective.Feature.ToString().ToLower() + "_cleared"] = cellFeatureObjective.Current;
			}
		}
		// Written even when false, so goo_objective is always present.
		properties[CellFeature.GOO.ToString().ToLower() + "_objective"] = hasGooObjective;
		bool hasCharmObjective = false;
		if(objectives.HasTileObjectives)
		{
			foreach (TileObjective tileObjective in objectives.TileObjectives)
			{
				if(tileObjective.Type == TileType.CHARM)
				{
					hasCharmObjective = true;
				}
				// Key is type and faction names lowercased and joined by underscores, such as
				// charm_<faction>_target.
				properties[tileObjective.Type.ToString().ToLower() + "_" + tileObjective.Faction.ToString().ToLower() + "_target"] = tileObjective.Target;
				properties[tileObjective.Type.ToString().ToLower() + "_" + tileObjective.Faction.ToString().ToLower() + "_cleared"] = tileObjective.Current;
			}
		}
		properties[TileType.CHARM.ToString().ToLower() + "_objective"] = hasCharmObjective;
		properties["immediate_objectives"] = hasGooObjective || hasCharmObjective;
		properties["score_target"] = objectives.ScoreObjective.Target;
		if(constraints.HasMoveConstraint)
		{
			properties["move_limit"] = constraints.MoveLimit;
		}
		if(constraints.HasTimeConstraint)
		{
			properties["time_limit"] = constraints.TimeLimit;
		}
		// No history counts as a first attempt, and the prev_* keys fall back to 0, so the same
		// keys appear either way.
		bool firstAttempt = milestoneHistory == null || milestoneHistory.AttemptCount == 0;
		int previousAttemptCount = milestoneHistory == null ? 0 : milestoneHistory.AttemptCount;
		properties["first_attempt"] = firstAttempt;
		properties["prev_attempt_count"] = previousAttemptCount;
		if(milestoneHistory != null)
		{
			properties["prev_completion_count"] = milestoneHistory.CompletionCount;
			properties["prev_high_score"] = milestoneHistory.HighScore;
			properties["prev_stars_earned"] = milestoneHistory.StarsEarned;
			properties["prev_purchases_made"] = milestoneHistory.PurchasesMade;
		}
		else
		{
			properties["prev_completion_count"] = 0;
			properties["prev_high_score"] = 0;
			properties["prev_stars_earned"] = 0;
			properties["prev_purchases_made"] = 0;
		}
	}

	/// <summary>
	/// Builds the level_ended properties. Counts come from gameStats by keys made with
	/// StatCounter.CreateKey from an event type and usually a name, and objectives, constraints and
	/// history add the same kinds of keys as at level start, plus completion and remaining values.
	/// </summary>
	public static void AddLevelEndedProperties(Dictionary<string, object> properties, PlayerConfig playerConfig,
		Objectives objectives, Constraints constraints, MilestoneResult milestoneHistory, GridSnapshot grid,
		StatData gameStats, int score, int scoreRank)
	{
		DragonData dragon = playerConfig.DragonData;
		string dragonPowerKey = StatCounter.CreateKey(GameEventType.DRAGONPOWERUSED, dragon.DragonId);
		int dragonPowerCount = gameStats.Get(dragonPowerKey);
		properties["dragon_power_used"] = dragonPowerCount;
		// The same count is also stored under a key named for the dragon, such as
		// <dragonid>_dragon_power_used.
		properties[dragon.DragonId.ToLower() + "_dragon_power_used"] = dragonPowerCount;
		// Only these four bomb types get match_* counts.
		TileType[] matchTileTypes = new TileType[]
		{
			TileType.ABOMB,
			TileType.HBOMB,
			TileType.VBOMB,
			TileType.FBOMB,
		};
		foreach(TileType tileType in matchTileTypes)
		{
			string matchKey = StatCounter.CreateKey(GameEventType.TILEMATCH, tileType.ToString());
			int matchCount = gameStats.Get(matchKey);
			properties["match_" + tileType.ToString().ToLower()] = matchCount;
		}
		properties["shuffles"] = gameStats.Get(StatCounter.CreateKey(GameEventType.SHUFFLE));
		if(constraints.HasMoveConstraint)
		{
			string movesAddedKey = StatCounter.CreateKey(GameEventType.MOVESADDED, "COUNT");
			int movesAddedCount = gameStats.Get(movesAddedKey);
			properties["moves_added"] = movesAddedCount;
		}
		if (constraints.HasTimeConstraint)
		{
			string timeAddedKey = StatCounter.CreateKey(GameEventType.TIMEADDED, "COUNT");
			int timeAddedCount = gameStats.Get(timeAddedKey);
			properties["time_added"] = timeAddedCount;
		}
		// Every ProductId except NONE gets an iap_*_purchased key, whatever its count.
		foreach(ProductId productId in Enum.GetValues(typeof(ProductId)))
		{
			if(productId == ProductId.NONE)
			{
				continue;
			}
			string productKey = StatCounter.CreateKey(GameEventType.PRODUCTPURCHASED, productId.ToString());
			int productCount = gameStats.Get(productKey);
			properties["iap_" + productId.ToString().ToLower() + "_purchased"] = productCount;
		}
		// Each booster except NONE reports both a _used and an _added count, read with two
		// different event types.
		foreach(BoosterType boosterType in Enum.GetValues(typeof(BoosterType)))
		{
			if(boosterType == BoosterType.NONE)
			{
				continue;
			}
			string boosterUsedKey = StatCounter.CreateKey(GameEventType.BOOSTERUSED, boosterType.ToString());
			int boosterUsedCount = gameStats.Get(boosterUsedKey);
			properties["booster_" + boosterType.ToString().ToLower() + "_used"] = boosterUsedCount;

			boosterUsedKey = StatCounter.CreateKey(GameEventType.BOOSTERADDED, boosterType.ToString());
			boosterUsedCount = gameStats.Get(boosterUsedKey);
			properties["booster_" + boosterType.ToString().ToLower() + "_added"] = boosterUsedCount;
		}
		bool hasGooObjective = false;
		if(objectives.HasCellFeatureObjectives)
		{
			foreach(CellFeatureObjective cellFeatureObjective in objectives.CellFeatureObjectives)
			{
				if(cellFeatureObjective.Feature == CellFeature.GOO)
				{
					hasGooObjective = true;
				}
				properties[cellFeatureObjective.Feature.ToString().ToLower() + "_target"] = cellFeatureObjective.Target;
				properties[cellFeatureObjective.Feature.ToString().ToLower() + "_cleared"] = cellFeatureObjective.Current;
				properties[cellFeatureObjective.Feature.ToString().ToLower() + "_completed"] = cellFeatureObjective.IsComplete;
			}
		}
		properties[CellFeature.GOO.ToString().ToLower() + "_objective"] = hasGooObjective;
		bool hasCharmObjective = false;
		if(objectives.HasTileObjectives)
		{
			foreach (TileObjective tileObjective in objectives.TileObjectives)
			{
				if(tileObjective.Type == TileType.CHARM)
				{
					hasCharmObjective = true;
				}
				properties[tileObjective.Type.ToString().ToLower() + "_" + tileObjective.Faction.ToString().ToLower() + "_target"] = tileObjective.Target;
				properties[tileObjective.Type.ToString().ToLower() + "_" + tileObjective.Faction.ToString().ToLower() + "_cleared"] = tileObjective.Current;
				// Example: target 20 with current 14 gives a remaining value of 6.
				properties[tileObjective.Type.ToString().ToLower() + "_" + tileObjective.Faction.ToString().ToLower() + "_remaining"] = tileObjective.Target - tileObjective.Current;
				properties[tileObjective.Type.ToString().ToLower() + "_" + tileObjective.Faction.ToString().ToLower() + "_completed"] = tileObjective.IsComplete;
			}
		}
		properties[TileType.CHARM.ToString().ToLower() + "_objective"] = hasCharmObjective;
		// Success depends only on the end objectives; the immediate objectives are reported
		// separately.
		bool success = objectives.AreEndObjectivesComplete;
		properties["immediate_objectives"] = hasGooObjective || hasCharmObjective;
		if(hasGooObjective || hasCharmObjective)
		{
			properties["immediate_objectives_completed"] = objectives.AreImmediateObjectivesComplete;
		}
		properties["score"] = score;
		// Example: scoreRank 2 gives 3 stars; stars_earned is written only on success.
		int stars = scoreRank + 1;
		properties["score_rank"] = scoreRank;
		if(success)
		{
			properties["stars_earned"] = stars;
		}
		properties["score_target"] = objectives.ScoreObjective.Target;
		properties["success"] = success;
		properties["elapsed_time"] = constraints.ElapsedTime;
		properties["moves_used"] = constraints.MovesUsed;
		if(constraints.HasMoveConstraint)
		{
			properties["move_limit"] = constraints.MoveLimit;
			properties["moves_purchased"] = constraints.MovesPurchased;
			properties["moves_remaining"] = constraints.MovesUsedByBonus;
		}
		if(constraints.HasTimeConstraint)
		{
			properties["time_limit"] = constraints.TimeLimit;
			properties["time_purchased"] = constraints.TimePurchased;
		}
		bool firstAttempt = milestoneHistory == null || milestoneHistory.AttemptCount == 0;
		int previousAttemptCount = milestoneHistory == null ? 0 : milestoneHistory.AttemptCount;
		properties["first_attempt"] = firstAttempt;
		properties["prev_attempt_count"] = previousAttemptCount;
		if(milestoneHistory != null)
		{
			properties["prev_completion_count"] = milestoneHistory.CompletionCount;
			properties["prev_high_score"] = milestoneHistory.HighScore;
			properties["prev_stars_earned"] = milestoneHistory.StarsEarned;
			properties["prev_purchases_made"] = milestoneHistory.PurchasesMade;
		}
		else
		{
			properties["prev_completion_count"] = 0;
			properties["prev_high_score"] = 0;
			properties["prev_stars_earned"] = 0;
			properties["prev_purchases_made"] = 0;
		}
		// score rank 0 = 1 star
		int previousStars = milestoneHistory == null ? 0 : milestoneHistory.StarsEarned;
		// Example: 3 stars now against 1 earned before gives stars_gained 2; a failed level always
		// reports 0.
		if(success)
		{
			properties["stars_gained"] = stars - previousStars;
		}
		else
		{
			properties["stars_gained"] = 0;
		}
		// Every CellFeature value gets a _remaining count read from the final grid snapshot.
		foreach(CellFeature cellFeature in Enum.GetValues(typeof(CellFeature)))
		{
			properties[cellFeature.ToString().ToLower() + "_remaining"] = grid.GetCellFeatureCount(cellFeature);
		}
	}

	public static void TrackLevelStarted(PlayerConfig playerConfig, Objectives objectives,
		Constraints constraints, MilestoneResult milestoneHistory)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddLevelStartProperties(properties, playerConfig, objectives, constraints, milestoneHistory);
		Track("level_started", properties, true);
	}

	public static void TrackQuestView(Quest quest)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["quest_id"] = quest.Id;
		properties["quest_name"] = quest.HumanId;
		Track("quest_view", properties, true);
	}

	public static void TrackCampaignClick(string campaignId)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["campaign_id"] = campaignId;
		properties["action"] = "select_campaign";
		Track("click", properties, true);

	}

	public static void TrackCampaignView(string campaignId)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["screen"] = "campaign";
		properties["campaign_id"] = campaignId;
		Track("view", properties, true);
	}

	public static void TrackCampaignIntroView(string campaignId, int introDialogIndex)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["intro_dialog"] = introDialogIndex;
		properties["campaign_id"] = campaignId;
		properties["dialog_index"] = introDialogIndex;
		Track("view", properties, true);
	}

	/// <summary>
	/// A null frame still records a "view" event, but with empty properties.
	/// </summary>
	public static void TrackStoryView(GameObject frame)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		if(frame != null)
		{
			properties["screen"] = "story";
			properties["frame"] = frame.name;
		}
		Track("view", properties, true);
	}

	public static void TrackQuestCompleted(Quest quest)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["quest_id"] = quest.Id;
		properties["quest_name"] = quest.HumanId;
		Track("quest_completed", properties, true);
	}

	public static void TrackQuestGateUnlocked(Quest quest, QuestGateState unlockMethod)
	{
		// A null quest records nothing.
		if (quest == null)
		{
			return;
		}

		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["quest_id"] = quest.Id;
		properties["quest_name"] = quest.HumanId;
		properties["unlock_method"] = unlockMethod.ToString().ToLower();
		Track("quest_gate_unlocked", properties, true);
	}

	/// <summary>
	/// stars_earned is scoreRank + 1; prev_purchases_made is added only when this is not a first
	/// attempt.
	/// </summary>
	public static void TrackMilestoneCompleted(MilestoneResult milestoneHistory, int scoreRank)
	{
	    var properties = new Dictionary<string, object>();
	    int stars = scoreRank + 1;
	    properties["stars_earned"] = stars;
	    bool firstAttempt = milestoneHistory == null || milestoneHistory.AttemptCount == 0;
	    int previousAttemptCount = milestoneHistory == null ? 0 : milestoneHistory.AttemptCount;
	    properties["first_attempt"] = firstAttempt;
	    properties["prev_attempt_count"] = previousAttemptCount;
	    if (!firstAttempt && milestoneHistory != null)
	    {
	        properties["prev_purchases_made"] = milestoneHistory.PurchasesMade;
	    }
	    Track("milestone_completed", properties);
	}

	public static void TrackLevelEnded(PlayerConfig playerConfig, Objectives objectives, Constraints constraints,
		MilestoneResult milestoneHistory, GridSnapshot grid, StatData gameStats, int score, int scoreRank)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		AddLevelEndedProperties(properties, playerConfig, objectives, constraints, milestoneHistory,
			grid, gameStats, score, scoreRank);
		Track("level_ended", properties, true);
	}

	public static void TrackSocialNetworkConnected(ProviderType provider)
	{
		// LOCAL connections are not reported.
		if(provider == ProviderType.LOCAL)
		{
			return;
		}
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["provider"] = provider.ToString().ToLower();
		Track("social_network_connected", properties);
	}

	/// <summary>
	/// Three branches, chosen by whether the account was local at startup and already registered.
	/// The first registration stores the current tracking id on the account and records
	/// "registration". A returning non-local login adopts the account's id and records
	/// "authenticated". A local account adopts the id silently. Every branch then records "login",
	/// marks the user logged in and starts a session.
	/// </summary>
	public static void TrackLogin()
	{
		SetPersistentProp("account_id", Account.Instance.Id);

		MobileAppTracking.SetUserId(Account.Instance.Id);

		RegistrationDate = Account.Instance.CreatedAt.ToUniversalTime();
		SetPersistentProp("registration_date", RegistrationDate);
		// The device's tracking id is written to the account here, so later logins on any device
		// can adopt it.
		if(!DragonAcademyController.LocalAccountAtStartup && !Account.Instance.PrivateData.IsRegistered)
		{
			Account.Instance.PrivateData.AnalyticsTrackingId = _trackingId;
			Account.Instance.PrivateData.IsRegistered = true;
			Account.SaveLocal();
			SetPersistentProp("login_status", "new");
			Track("registration");
			MobileAppTracking.TrackRegistration();
		}
		else if(!DragonAcademyController.LocalAccountAtStartup && Account.Instance.PrivateData.IsRegistered)
		{
			Track("authenticated"); // it's important to track this event before repairing the tracking id - this way it reflect reality that we have installed before
			
			/* recovering the device tracking id in case of missing device id */
			_trackingId = Account.Instance.PrivateData.AnalyticsTrackingId;
			LocalStorage.Instance.StoreString(TRACKING_ID_KEY, _trackingId);
			
			SetPersistentProp("login_status", "returning");			
			// The second authenticated event is recorded after the id swap and after login_status
			// is set to returning.
			Track("authenticated");
			
		}
		else
		{
			// Adopts the account's stored tracking id and persists it locally, without an
			// authenticated event.
			_trackingId = Account.Instance.PrivateData.AnalyticsTrackingId;
			LocalStorage.Instance.StoreString(TRACKING_ID_KEY, _trackingId);
			SetPersistentProp("login_status", "returning");
		}
		Track("login");

		// Set before StartSession, so later EndSession calls can record session_ended.
		_isLoggedIn = true;
		StartSession();
	}

	/// <summary>
	/// Each pass hands off up to BATCH_SIZE events, so batches 3 moves at most 30.
	/// </summary>
	public static void FlushEvents(int batches = 1)
	{
		if(_instance != null)
		{
			for(int i = 0; i < batches; i++)
			{
				_instance.Flush();
			}
		}
	}

	/// <summary>
	/// Offline, the events stay queued for a later call. Events whose names start with "$" skip
	/// Metrics, and names in MIXPANEL_EXCLUSION_LIST skip MixPanel, so "level_started" goes to
	/// Metrics only.
	/// </summary>
	private void Flush()
	{
		// Don't try to flush if we don't have internet connection
		if(DragonAcademyController.InternetAvailability != DragonAcademyController.NetworkStatus.ONLINE)
		{
			return;
		}
		if (_queue == null || _queue.Events.Count == 0)
		{
			return;
		}
		// Example: 25 queued gives a batch of 10 and leaves 15; 4 queued gives a batch of 4 and
		// empties the queue.
		int batchSize = Mathf.Min(BATCH_SIZE, _queue.Events.Count);
		List<TrackedEvent> batch = _queue.Events.GetRange(0, batchSize);
		// The batch leaves the queue before handing off, and the shortened queue is then saved, so
		// the stored queue no longer holds these events.
		_queue.Events.RemoveRange(0, batchSize);
		foreach (TrackedEvent evt in batch)
		{
			if(!evt.EventName.StartsWith("$"))
			{
				Metrics.Track(evt.EventName, evt.Properties, evt.CreationDate, evt.IncludePersistentProps);
			}
			if(Array.IndexOf(MIXPANEL_EXCLUSION_LIST, evt.EventName) == -1)
			{
				MixPanel.Track(evt.EventName, evt.Properties, evt.CreationDate, evt.IncludePersistentProps);
			}
		}
		// Both client flushes run as coroutines on this component, which is why Flush is an
		// instance method.
		StartCoroutine(Metrics.Flush());
		StartCoroutine(MixPanel.Flush());
		StoreEventQueue(_queue);
	}

	public void Awake()
	{
		// Static hooks such as FlushEvents reach the component through this reference.
		_instance = this;
	}

	/// <summary>
	/// A null product or a tier of 0 or less gives 0.
	/// </summary>
	public static float GetProductPrice(Product product)
	{
		float price = 0;
		if(product != null)
		{
			int tier = product.PriceTier;
			if (tier > 0)
			{
				price = GetProductPrice(tier);
			}
		}
		return price;
	}

	/// <summary>
	/// Example: tier 10 gives 9.99, tier 60 gives 99.99, and a tier outside 1 to 87 gives 0.
	/// </summary>
	public static float GetProductPrice(int tier)
	{
		if (_iosPriceTiers.ContainsKey(tier))
		{
			return _iosPriceTiers[tier];
		}
		return 0;
	}

	// tier to price mapping
	static Dictionary<int, float> _iosPriceTiers = new Dictionary<int, float>
	{
		{ 1, .99F},
		{ 2, 1.99F},
		{ 3, 2.99F},
		{ 4, 3.99F},
		{ 5, 4.99F},
		{ 6, 5.99F},
		{ 7, 6.99F},
		{ 8, 7.99F},
		{ 9, 8.99F},
		{ 10, 9.99F},
		{ 11, 10.99F},
		{ 12, 11.99F},
		{ 13, 12.99F},
		{ 14, 13.99F},
		{ 15, 14.99F},
		{ 16, 15.99F},
		{ 17, 16.99F},
		{ 18, 17.99F},
		{ 19, 18.99F},
		{ 20, 19.99F},
		{ 21, 20.99F},
		{ 22, 21.99F},
		{ 23, 22.99F},
		{ 24, 23.99F},
		{ 25, 24.99F},
		{ 26, 25.99F},
		{ 27, 26.99F},
		{ 28, 27.99F},
		{ 29, 28.99F},
		{ 30, 29.99F},
		{ 31, 30.99F},
		{ 32, 31.99F},
		{ 33, 32.99F},
		{ 34, 33.99F},
		{ 35, 34.99F},
		{ 36, 35.99F},
		{ 37, 36.99F},
		{ 38, 37.99F},
		{ 39, 38.99F},
		{ 40, 39.99F},
		{ 41, 40.99F},
		{ 42, 41.99F},
		{ 43, 42.99F},
		{ 44, 43.99F},
		{ 45, 44.99F},
		{ 46, 45.99F},
		{ 47, 46.99F},
		{ 48, 47.99F},
		{ 49, 48.99F},
		{ 50, 49.99F},
		{ 51, 54.99F},
		{ 52, 59.99F},
		{ 53, 64.99F},
		{ 54, 69.99F},
		{ 55, 74.99F},
		{ 56, 79.99F},
		{ 57, 84.99F},
		{ 58, 89.99F},
		{ 59, 94.99F},
		{ 60, 99.99F},
		{ 61, 109.99F},
		{ 62, 119.99F},
		{ 63, 124.99F},
		{ 64, 129.99F},
		{ 65, 139.99F},
		{ 66, 149.99F},
		{ 67, 159.99F},
		{ 68, 169.99F},
		{ 69, 174.99F},
		{ 70, 179.99F},
		{ 71, 189.99F},
		{ 72, 199.99F},
		{ 73, 209.99F},
		{ 74, 219.99F},
		{ 75, 229.99F},
		{ 76, 239.99F},
		{ 77, 249.99F},
		{ 78, 299.99F},
		{ 79, 349.99F},
		{ 80, 399.99F},
		{ 81, 449.99F},
		{ 82, 499.99F},
		{ 83, 599.99F},
		{ 84, 699.99F},
		{ 85, 799.99F},
		{ 86, 899.99F},
		{ 87, 999.99F},
	};

	/// <summary>
	/// The size check runs before the add, so a queue at 1024 still accepts one more and the queue
	/// tops out at 1025 events.
	/// </summary>
	private static void EnqueueEvent(string eventName, Dictionary<string, object> props, bool includePersistentProps)
	{
		if(_queue == null)
		{
			return;
		}
		// If there are too many events in the queue, don't enqueue
		if (_queue.Events.Count > 1024)
		{
			return;
		}
		TrackedEvent evt = new TrackedEvent(eventName, props, includePersistentProps);
		_queue.Events.Add(evt);
	}

	/// <summary>
	/// Saves the current queue; does nothing before Init because _queue is null.
	/// </summary>
	public static void StoreEventQueue()
	{
		StoreEventQueue(_queue);
	}

	private static void StoreEventQueue(EventQueue queue)
	{
		if (queue == null)
		{
			return;
		}
		string serializedQueue = Json.GetJsonString(queue, false, false);
		// The compressed result is stored as a string under EVENT_QUEUE_KEY.
		var storedQueue = GZip.Compress(serializedQueue);
		LocalStorage.Instance.StoreString(EVENT_QUEUE_KEY, storedQueue);
	}

	/// <summary>
	/// If the key is present but the data deserializes to null, an error is logged and an empty
	/// queue replaces it. A missing key also yields an empty queue, saved at once.
	/// </summary>
	private static EventQueue LoadEventQueue()
	{
		EventQueue queue = null;
		if(LocalStorage.Instance.HasKey(EVENT_QUEUE_KEY))
		{
            string storedQueue = LocalStorage.Instance.LoadString(EVENT_QUEUE_KEY, null);
			string serializedQueue = GZip.Decompress(storedQueue);
			queue = Json.GetObjectFromJson<EventQueue>(serializedQueue);
			if (queue == null)
			{
				Debug.LogError("Unable to load event queue from local storage");
			}
		}
		if(queue == null)
		{
			queue = new EventQueue();
			StoreEventQueue(queue);
		}
		return queue;
	}

	/// <summary>
	/// The Events list is created in the constructor and exposed with a private setter.
	/// </summary>
	public class EventQueue
	{
		public EventQueue()
		{
			Events = new List<TrackedEvent>();
		}

		public List<TrackedEvent> Events {get; private set;}
	}

	/// <summary>
	/// Snapshot of one tracked call; CreationDate is fixed when the event is built, so the clients
	/// get the original time even if it is flushed after a restart.
	/// </summary>
	public class TrackedEvent
	{
		public TrackedEvent() { }

		public TrackedEvent(string eventName, Dictionary<string, object> props, bool includePersistentProps)
		{
			EventName = eventName;
			// Holds the caller's dictionary itself, not a copy, so later changes to that
			// dictionary show up when the event is flushed.
			Properties = props;
			IncludePersistentProps = includePersistentProps;
			CreationDate = DateTime.UtcNow;
		}

		public string EventName;
		public Dictionary<string, object> Properties;
		public bool IncludePersistentProps {get; private set;}
		public DateTime CreationDate {get; private set;}
	}
}
