/*
 * Loads the game's configuration data (levels, campaigns, board guides, offers, products, puzzles,
 * messages, achievements, timed events, settings and bonus purchase data) and puts it in
 * DataCache. Each item is read first as gzip-compressed JSON kept in LocalStorage under a
 * "download_" key, and otherwise from a JSON TextAsset in Resources. Init creates one persistent
 * instance, whose Initialize may purge the downloaded copies, populates the data at once and then
 * starts the server coroutine. Later, ConditionallyRefresh either repopulates when a refresh is
 * pending or checks the server once the poll interval has passed. Numbered sets are read as
 * name_0001, name_0002 and so on, up to the first missing one.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class StaticData : BaseScript
{
	#region Constants
	private const string LEVEL_ROOT_DIR	= "Data";
	private const string LEVEL_DATA_DIR	= "Data/Levels";
	private const string DL_PREPEND		= "download_";
	private const string DL_RECORD		= "downloads_hash";
	#endregion

	#region Properties
	public static GameSettings GameSettings { get; private set; }

	/// <summary>
	/// Picks one bonus entry for the account once and keeps it in s_bucket; until a pick succeeds,
	/// this needs loaded bonus data and an Account. The account's creation time in seconds, modulo
	/// the total weight, selects the first entry whose running weight total reaches it. Example:
	/// weights 30 and 70 give a total of 100, and an account created 1234 s after the epoch gives
	/// 34; 30 is below 34 but 100 reaches it, so the second entry is chosen. A remainder of 0
	/// always picks the first entry.
	/// </summary>
	public static BonusIAPData BONUS_IAP {
		get {
			if (s_bucket == null && s_bonusData != null && s_bonusData.Length > 0 && Account.Instance != null) {
				// Figure out the weights.
				int totalWeights = 0;
				foreach (var datum in s_bonusData) {
					totalWeights += datum.Weight;
				}

				// Convert to POSIX timestamp.
				DateTime dateTime = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);

				// Now get total seconds since the POSIX epoch.
				int totalSeconds = 0;
				// The result is measured against the UTC Unix epoch and rounded to whole seconds
				// by Convert.ToInt32.
				TimeSpan ts = Account.Instance.CreatedAt - dateTime;
				totalSeconds = Convert.ToInt32(ts.TotalSeconds);

				// Use modulus to wrap when against weighting.
				int mod = totalSeconds % totalWeights;

				// Now find out which the Bonus IAP falls into.
				int check = 0;
				foreach (var datum in s_bonusData) {
					check += datum.Weight;
					if (check >= mod) {
						s_bucket = datum;
						break;
					}
				}
			}

			// This placeholder is built fresh on every call and is not stored, so the weighted
			// pick is tried again on the next access once data or an Account exists.
			if (s_bucket == null) {
				return new BonusIAPData {
					NumberOfLosses = -1,
					Weight = 100,
					ProductId = "none",
				};
			}
			return s_bucket;
		}
	}
	#endregion

	#region Fields
	/// <summary>
	/// Entries are deserialized from the "iap_bonus_experiment" JSON in PopulateData.
	/// </summary>
	public class BonusIAPData
	{
		public int Weight;
		public int NumberOfLosses;
		public string ProductId;
		public int Quantity;
	}

	/// <summary>
	/// Once set, s_bucket is never cleared in this class, so a later PopulateData that replaces
	/// s_bonusData does not change a bonus already picked.
	/// </summary>
	static BonusIAPData		s_bucket;
	static BonusIAPData[]	s_bonusData;

	bool				_loaded;
	bool				_hasPending;

	static StaticData	s_instance;
	/// <summary>
	/// Minutes that must pass before ConditionallyRefresh asks the server again.
	/// </summary>
	static int			s_pollFreqMin = 60;
	/// <summary>
	/// Set in Start and again each time ConditionallyRefresh starts a server check.
	/// </summary>
	static DateTime		s_lastPoll;
	#endregion

	#region Static Methods
	/// <summary>
	/// Called at the root of App.cs - to synchronously load up all the data resources that
	/// will be used during the lifecycle of the app.
	/// </summary>
	public static void Init()
	{
		// A repeated call does nothing once the instance exists.
		if (s_instance == null) {
			GameObject go = new GameObject("Static Data");
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<StaticData>();

			// Initialize runs synchronously, so cached or bundled data is already in DataCache
			// when Init returns.
			s_instance.Initialize();
		}
	}

	public static bool HasData {
		get {
			return s_instance != null && s_instance.Loaded;
		}
	}

	/// <summary>
	/// Init must have been called first, because s_instance is dereferenced. A pending refresh
	/// takes priority over polling, and in that case the poll time is left unchanged.
	/// </summary>
	public static void ConditionallyRefresh()
	{
		if (s_instance.PendingRefresh) {
			s_instance.PopulateData();
		}
		else if ((DateTime.Now - s_lastPoll).TotalMinutes > s_pollFreqMin) {
			s_instance.CheckServer();
			s_lastPoll = DateTime.Now;
		}
	}

	public static LevelConfig GetLevelConfig(string id)
	{
		// Reads straight from Resources under the current campaign's id and does not use DataCache
		// or the downloaded copies; it returns null when the asset is missing.
		TextAsset textAsset = (TextAsset)Resources.Load("Levels/" + QuestController.CurrentCampaign.Id + "/" + id, typeof(TextAsset));
		if (textAsset == null) {
			return null;
		}

		string jsonText = textAsset.text;
		LevelConfig cfg = Json.GetObjectFromJson<LevelConfig>(jsonText);

		return cfg;
	}

	/// <summary>
	/// The downloaded copy is stored under download_&lt;campaignId&gt;_&lt;filename&gt;. Any
	/// exception is logged and the method returns what it has loaded so far. A failure while
	/// decoding the downloaded copy therefore skips the Resources fallback and returns null.
	/// </summary>
	public static Quest GetQuestWithFilename(string campaignId, string filename)
	{
		Quest ret = null;

		// Try the local cache first ... then the binary resources.
		try {
			// Try the local cache first.
			LocalStorage ls = LocalStorage.Instance;
			string jsonCompressed = ls.LoadString(DL_PREPEND + campaignId + "_" + filename);
			if (!string.IsNullOrEmpty(jsonCompressed)) {
				string jsonText = GZip.Decompress(jsonCompressed);
				ret = Json.GetObjectFromJson<Quest>(jsonText);
			}

			if (ret == null) {
				TextAsset textAsset = (TextAsset)Resources.Load("Quests/" + campaignId + "/" + filename, typeof(TextAsset));
				if (textAsset != null) {
					string jsonText = textAsset.text;
					ret = Json.GetObjectFromJson<Quest>(jsonText);
				}
			}
		} catch (Exception ex) {
			Debug.LogException(ex);
		}

		return ret;
	}
	#endregion

	#region Properties
	public bool Loaded {
		get { return _loaded; }
	}

	public bool PendingRefresh {
		get { return _hasPending; }
	}
	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Only the instance that Init stored survives; any other copy of this component is destroyed
	/// before it can touch s_lastPoll.
	/// </summary>
	public void Start()
	{
		// If theres multiple instances of StaticData due to scene changes, kill off any but the
		// first one.
		if (s_instance != this) {
			Destroy(gameObject);
			return;
		}

		s_lastPoll = DateTime.Now;
	}
	#endregion

	#region Public Methods
	public void Initialize()
	{
		DontDestroyOnLoad(gameObject);

		// Whether or not to use server-sent data or bundled data only.
		bool useLocalData = AdminFlags.IsSet("useLocalDataOnly");

		// Delete the local cache of server-sent data if we're only allowing bundled data, IE local overrides server.
		if (useLocalData) {
			DeleteFile("products");
			DeleteFile("cogs");
			DeleteFiles("bguide");
			DeleteFiles("offer_reward");
			DeleteFiles("quest");
			DeleteFiles("campaign");
			DeleteFiles("timed_event");
			DeleteFile("motds");
			DeleteFile("achievements");

			// Delete the hash, so it can't find a record that says "we have downloaded everything"
			LocalStorage.Instance.DeleteKey(DL_RECORD);
		}

		// Now populate the data pools from cached data - if there's any.
		PopulateData();

		// If we're only gonna use bundled data, then no need to start the server sync process.
		if (!useLocalData) {
			StartCoroutine(LoadStaticDataFromServer());
		}
	}

	public void CheckServer()
	{
		StartCoroutine(LoadStaticDataFromServer());
	}

	/// <summary>
	/// Builds every list first and only then swaps them into DataCache. Types that the current mode
	/// does not load stay as empty lists, and their cache is still cleared. _loaded is false only
	/// for the length of this synchronous call.
	/// </summary>
	public void PopulateData()
	{
		// Flag that we're busy ...
		_loaded = false;

		List<LevelConfig> levels						= new List<LevelConfig>();
		List<BoardGuideConfig> bguides					= new List<BoardGuideConfig>();
		List<OfferConfig> offers						= new List<OfferConfig>();
		List<Campaign> campaigns						= new List<Campaign>();
		List<Product>	products						= new List<Product>();
		List<CogsPuzzle> cogPuzzles						= new List<CogsPuzzle>();
		BonusIAPData[] bonusIAP							= new BonusIAPData[0];
		List<TimedEvent> timedEvents					= new List<TimedEvent>();
		List<MOTD>		motds							= new List<MOTD>();
		List<AchievementSpec> achievements				= new List<AchievementSpec>();


		// In editor mode, campaigns are read with localOnly true, which skips the downloaded
		// copies and uses only the bundled assets.
		if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.EDITOR) {
			levels			= LoadLevelsFromFileSystem();
			products		= new List<Product>(GetDataFile<Product[]>("products", "Products") ?? new Product[0]);
			campaigns		= GetDataFiles<Campaign>("campaign", "Campaigns", true);
		}
		else if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.QUEST) {
			bguides			= GetDataFiles<BoardGuideConfig>("bguide", "BoardGuides");
			offers			= GetDataFiles<OfferConfig>("offer", "Offers");
			campaigns		= GetDataFiles<Campaign>("campaign", "Campaigns", true);
			products		= new List<Product>(GetDataFile<Product[]>("products", "Products") ?? new Product[0]);
			cogPuzzles		= new List<CogsPuzzle>(GetDataFile<CogsPuzzle[]>("puzzles", "COGS") ?? new CogsPuzzle[0]);
			motds			= new List<MOTD>(GetDataFile<MOTD[]>("motds", "MOTDs") ?? new MOTD[0]);
			achievements	= new List<AchievementSpec>(GetDataFile<AchievementSpec[]>("achievements", "Achievements") ?? new AchievementSpec[0]);
			// This can be null when neither source has the file; the null check further down keeps
			// the previous s_bonusData in that case.
			bonusIAP		= GetDataFile<BonusIAPData[]>("iap_bonus_experiment", "BonusIAPExperiment");

			timedEvents		= GetDataFiles<TimedEvent>("timed_event", "TimedEvents");
		}
		else if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH) {
			// Loads every level asset in Resources/Levels across all campaigns and sorts them with
			// LevelConfig's default ordering.
			levels = LoadLevelsFromAssets();
			levels.Sort();
		}

		// Loaded in every mode.
		GameSettings		= GetDataFile<GameSettings>("game_settings", "Settings"); // no campaign

		// Clear out current cache.
		DataCache.Clear<BoardGuideConfig>();
		DataCache.Clear<Campaign>();
		DataCache.Clear<Product>();
		DataCache.Clear<OfferConfig>();
		DataCache.Clear<CogsPuzzle>();
		DataCache.Clear<LevelConfig>();
		DataCache.Clear<TimedEvent>();
		DataCache.Clear<MOTD>();
		DataCache.Clear<AchievementSpec>();

		// Load up new cache.
		DataCache.Add<BoardGuideConfig>(bguides);
		DataCache.Add<Campaign>(campaigns);
		DataCache.Add<Product>(products);
		DataCache.Add<OfferConfig>(offers);
		DataCache.Add<CogsPuzzle>(cogPuzzles);
		DataCache.Add<TimedEvent>(timedEvents);
		DataCache.Add<MOTD>(motds);
		DataCache.Add<AchievementSpec>(achievements);

		// LevelConfig is cleared above, so modes that load no levels leave the level cache empty;
		// GetLevelConfig does not depend on it.
		if (levels.Count > 0) {
			DataCache.Clear<LevelConfig>();
			DataCache.Add<LevelConfig>(levels);
		}

		// Init client service experiments.
		if (GameSettings != null) {
			ExperimentManager.Init(GameSettings.ExperimentData);
		}

		if (bonusIAP != null) {
			s_bonusData = bonusIAP;
		}

		CampaignLog.SyncStaticData = true;

		// Flag that we're ready ...
		_loaded = true;
		_hasPending = false;
	}

	public static List<LevelConfig> LoadLevelsFromFileSystem()
	{
		List<LevelConfig> ret = new List<LevelConfig>();

		return ret;
	}

	private List<LevelConfig> LoadLevelsFromAssets()
	{
		List<LevelConfig> ret = new List<LevelConfig>();

		foreach(TextAsset textAsset in Resources.LoadAll("Levels", typeof(TextAsset)))
		{
			string jsonText = textAsset.text;
			ret.Add(Json.GetObjectFromJson<LevelConfig>(jsonText));
		}

		return ret;
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Looks up LocalStorage key download_&lt;id&gt;, decompresses it and parses it, then falls
	/// back to Resources/&lt;resourceFolder&gt;/&lt;id&gt;. Setting localOnly to true skips the
	/// LocalStorage step. A parse that yields null also triggers the fallback. Exceptions are
	/// logged, and null (or the partial result) is returned.
	/// </summary>
	private T GetDataFile<T>(string id, string resourceFolder, bool localOnly = false) where T : class
	{
		T ret = default(T);

		try {

			if (localOnly == false) {
				string jsonCompressed = LocalStorage.Instance.LoadString(DL_PREPEND + id);
				if (!string.IsNullOrEmpty(jsonCompressed)) {
					string jsonText = GZip.Decompress(jsonCompressed);
					ret = Json.GetObjectFromJson<T>(jsonText);
				}
			}

			if (ret == null) {
				TextAsset textAsset = (TextAsset)Resources.Load(resourceFolder + "/" + id, typeof(TextAsset));
				if (textAsset != null) {
					string jsonText = textAsset.text;
					ret = Json.GetObjectFromJson<T>(jsonText);
				}
			}

		}
		catch (Exception ex) {
			Debug.LogException(ex);
		}

		return ret;
	}

	/// <summary>
	/// Indexes start at 1 and are padded to four digits, e.g. "campaign_0001", "campaign_0002".
	/// Reading stops at the first index that yields nothing, so a gap ends the set. The method
	/// returns null rather than an empty list when even _0001 is missing.
	/// </summary>
	private List<T> GetDataFiles<T>(string rootName, string resourceFolder, bool localOnly = false)
		where T : class
	{
		List<T> ret = new List<T>();

		T data = null;
		int i = 0;
		do {
			i++;
			data = GetDataFile<T>(rootName + "_" + i.ToString("D4"), resourceFolder, localOnly);
			if (data != null) {
				ret.Add(data);
			}
		} while (data != null);

		if (ret.Count > 0) {
			return ret;
		}
		return null;
	}

	private void DeleteFile(string id)
	{
		LocalStorage.Instance.DeleteKey(DL_PREPEND + id);
	}

	/// <summary>
	/// Deletes consecutive downloaded keys from _0001 upward and stops at the first index that has
	/// no key.
	/// </summary>
	private void DeleteFiles(string rootName)
	{
		LocalStorage ls = LocalStorage.Instance;
		int i = 1;
		while (ls.HasKey(DL_PREPEND + rootName + "_" + i.ToString("D4")) == true) {
			ls.DeleteKey(DL_PREPEND + rootName + "_" + i.ToString("D4"));
			i++;
		}
	}
	#endregion
}
