/*
 * Persists and merges the player's account. SaveLocal(false) only sets a flag. Update then writes
 * the account JSON to PlayerPrefs, and to Whispersync when that service is ready, once more than
 * five real seconds have passed. While nothing is pending, Update keeps moving the timer forward,
 * so a save lands about five seconds after the first request and later requests join it. Save
 * pushes the account and then syncs if needed. LoadLocal prefers PlayerPrefs and falls back to
 * Whispersync. MergeAccounts folds another copy of the account into ours field by field.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using ClientSDK.Utils;

public class AccountManager : BaseScript {
	/// <summary>
	/// Null until Start runs.
	/// </summary>
	public static AccountManager Instance;

	private float _lastLocalSave;
	private bool _pendingLocalSave;
	/// <summary>
	/// Seconds, compared with realtimeSinceStartup, so time scaling does not stretch it.
	/// </summary>
	private const int LOCAL_SAVE_INTERVAL = 5;

	public void Start() {
		Instance = this;
	}

	public void Update() {
		float time = Time.realtimeSinceStartup;
		float interval = Time.realtimeSinceStartup - _lastLocalSave;

		// Example: a request at t=10 is written on the first frame after t=15, and any requests in
		// between share that one write.
		if (_pendingLocalSave) {
			if (interval > LOCAL_SAVE_INTERVAL) {
				SaveLocal();
			}
		} else {
			_lastLocalSave = time;
		}
	}

	/// <summary>
	/// Writes the same JSON under "account" in both stores, which is where LoadLocal reads it back
	/// from.
	/// </summary>
	private void SaveLocal() {
		var account_json = Json.GetJsonString(Account.Instance);

		PlayerPrefs.SetString("account", account_json);
		PlayerPrefs.Save();

		// Resetting both values stops Update from writing again until the next request.
		_pendingLocalSave = false;
		_lastLocalSave = Time.realtimeSinceStartup;

		if (AGSClient.IsServiceReady()) {
			AGSGameDataMap gameDataMap = AGSWhispersyncClient.GetGameData();
			if (gameDataMap != null) {
				Logger.Log("Saving account via Whispersync...");
				AGSSyncableString account = gameDataMap.GetLatestString("account");
				account.Set(account_json);
			}
		}
	}

	/// <summary>
	/// With force the write happens now; otherwise Update performs it later.
	/// </summary>
	public void SaveLocal(bool force) {
		if (force) {
			SaveLocal();
		} else {
			_pendingLocalSave = true;
		}
	}

	public IEnumerator Save() {
		if (Account.Instance == null) {
			Logger.LogError("Trying to save null Account.Instance");
			yield break;
		}

		// Campaign progress is refreshed and a local save is requested before the in-progress
		// check, so local state is kept even when the push is skipped.
		Account.Instance.UpdatePublicCampaignProgress();
		Account.SaveLocal(false);

		// If we're currently saving, don't try pushing again
		if (Account.IsSaving) {
			Logger.Log("Trying to save with another in progress.");
			yield break;
		}

		// Push runs first; Sync runs only if the account still reports NeedsSync afterwards.
		yield return WaitFor(Account.Push());

		if (Account.NeedsSync) {
			yield return WaitFor(Account.Sync());
		}
	}

	/// <summary>
	/// Ends without calling Account.Init when neither store yields a non-empty string. Otherwise
	/// the last value it yields is the loaded account.
	/// </summary>
	public IEnumerator LoadLocal() {
		string account_json = null;

		// Try local first
		if (PlayerPrefs.HasKey("account")) {
			account_json = PlayerPrefs.GetString("account");
		}

		// Otherwise, try Whispersync (for Kindle devices)
		else if (DragonAcademyController.PlatformSocialProvider == ClientSDK.Renrevel.ProviderType.WHISPERSYNC) {
			// The provider must be initialized before the service can report ready and the data
			// map can be read.
			yield return StartCoroutine(ChaosSocial.Instance.InitializeProvider(DragonAcademyController.PlatformSocialProvider));

			if (AGSClient.IsServiceReady()) {
				Logger.Log("Loading account via Whispersync...");
				AGSGameDataMap gameDataMap = AGSWhispersyncClient.GetGameData();
				AGSSyncableString account = gameDataMap.GetLatestString("account");
				account_json = account.GetValue();
			}
		}

		if (string.IsNullOrEmpty(account_json)) {
			yield break;
		}

		// The parsed account replaces the current one through Account.Init.
		Account.Init(Json.GetObjectFromJson<Account>(account_json));
		yield return Account.Instance;
	}

	/// <summary>
	/// Runs on an alert click: it opens the store page and shows the alert again.
	/// </summary>
	private void OnAlertClicked(string btn) {
		Application.OpenURL ("market://details?id=com.example.dragonacademy");
		EtceteraAccess.ShowAlert ("New Version", "A new version of Dragon Academy is available.", "Okay");
	}

	/// <summary>
	/// Mutates ours and returns it. If theirs has a nonzero DataVersion newer than ours, nothing is
	/// merged and only the alert is shown.
	/// </summary>
	public Account MergeAccounts(Account ours, Account theirs) {
		// if their data version is larger than ours, we have to reveal the truth and get the hell out of there
		if (theirs.DataVersion > 0 && theirs.DataVersion > ours.DataVersion) {
			// Removing the handler before adding it keeps at most one subscription across repeated
			// merges.
			EtceteraAccess.AlertButtonClicked -= OnAlertClicked;
			EtceteraAccess.AlertButtonClicked += OnAlertClicked;
			EtceteraAccess.ShowAlert ("New Version", "A new version of Dragon Academy is available.", "Okay");
			return ours;
		}

		// We want to be gentle with lives so auto add until here have enough
		// since the player will always want more. (even if their supposedly already has more)
		while (ours.PrivateData.Lives < theirs.PrivateData.Lives) {
			// Lives only rise here; ours never loses lives.
			ours.PrivateData.AddLife();
		}

		// Combine device ids
		List<string> deviceIds = new List<string>();
		// Keeps ours' ids in order, then appends theirs that are not already present. Example:
		// [a,b] and [b,c] become [a,b,c].
		if (ours.DeviceIds != null) {
			deviceIds = ours.DeviceIds.Concat(deviceIds).ToList();
		}
		if (theirs.DeviceIds != null) {
			List<string> newDeviceIds = theirs.DeviceIds.Where(x => !deviceIds.Contains(x)).ToList();
			deviceIds = deviceIds.Concat(newDeviceIds).ToList();
		}
		ours.DeviceIds = deviceIds;

		// Combine dragon data
		Dictionary<string, DragonData> theirDragons = theirs.PrivateData.Dragons;
		// Dragons found only in theirs are added. Otherwise the higher level wins, and at equal
		// level the higher Xp wins. Example: ours L3/50 versus theirs L3/80 gives L3/80; ours L4/0
		// versus theirs L3/999 stays L4/0.
		foreach (KeyValuePair<string, DragonData> pair in theirDragons) {
			if (!ours.PrivateData.Dragons.ContainsKey(pair.Key)) {
				ours.PrivateData.Dragons.Add(pair.Key, pair.Value);
			}

			DragonData ourDragonData = ours.PrivateData.Dragons[pair.Key];
			if (ourDragonData.Level < pair.Value.Level || (ourDragonData.Level == pair.Value.Level && ourDragonData.Xp < pair.Value.Xp)) {
				ourDragonData.Level = pair.Value.Level;
				ourDragonData.Xp = pair.Value.Xp;
			}
		}

		// Combine booster counts
		var boosters = ours.PrivateData.Boosters;
		var theirBoosters = theirs.PrivateData.Boosters;
		// Each booster count becomes the larger of the two, and types found only in theirs are
		// added.
		foreach (KeyValuePair<BoosterType, int> booster in theirBoosters) {
			if (boosters.ContainsKey(booster.Key) && boosters[booster.Key] < booster.Value) {
				boosters[booster.Key] = booster.Value;
			} else if (!boosters.ContainsKey(booster.Key)) {
				boosters.Add(booster.Key, booster.Value);
			}
		}

		// Combine campaign logs
		CampaignLog log1 = ours.PrivateData.CampaignLog;
		CampaignLog log2 = theirs.PrivateData.CampaignLog;
		MergeCampaignLogs(log1, log2);

		// Version is taken from theirs. It is separate from the DataVersion checked above.
		ours.Version = theirs.Version;

		return ours;
	}

	/// <summary>
	/// Iterates the campaigns from QuestUtils rather than the logs' own entries, so only those
	/// campaigns are merged.
	/// </summary>
	private static void MergeCampaignLogs(CampaignLog log1, CampaignLog log2) {
		foreach (Campaign campaign in QuestUtils.GetCampaigns()) {
			CampaignHistory history1 = log1.GetCampaignHistory(campaign.Id);
			CampaignHistory history2 = log2.GetCampaignHistory(campaign.Id);

			MergeCampaignHistories(campaign, history1, history2);
		}
	}

	private static void MergeCampaignHistories(Campaign campaign, CampaignHistory history1, CampaignHistory history2) {
		foreach (Quest quest in campaign.Quests) {
			QuestHistory questHistory1 = history1.GetQuestHistory(quest);
			QuestHistory questHistory2 = history2.GetQuestHistory(quest);

			MergeQuestHistories(quest, questHistory1, questHistory2);
		}

		// Diplomas become a union, with ours first.
		foreach (string diploma in history2.Diplomas) {
			if (!history1.Diplomas.Contains(diploma)) {
				history1.Diplomas.Add(diploma);
			}
		}
	}

	/// <summary>
	/// Merges each milestone, then applies unlock as a one-way OR. For the gate, the earlier unlock
	/// wins along with its state. Example: ours unlocked at 200 and theirs at 150 gives theirs'
	/// state at 150.
	/// </summary>
	private static void MergeQuestHistories(Quest quest, QuestHistory history1, QuestHistory history2) {
		foreach (Milestone milestone in quest.Milestones) {
			MilestoneResult result1 = history1.GetMilestoneResult(milestone);
			MilestoneResult result2 = history2.GetMilestoneResult(milestone);
			
			MergeMilestoneResults(milestone, result1, result2);
		}

		if (history2.IsUnlocked) {
			history1.Unlock();
		}

		if (history1.IsGateUnlocked) {
			if (history2.IsGateUnlocked && history2.GateUnlockTimestamp < history1.GateUnlockTimestamp) {
				history1.UnlockGate(history2.GateState, history2.GateUnlockTimestamp);
			}
		} else {
			if (history2.IsGateUnlocked) {
				history1.UnlockGate(history2.GateState, history2.GateUnlockTimestamp);
			}
		}
	}

	/// <summary>
	/// Counts, high score and stars take the larger value. First timestamps take the earlier one
	/// and last timestamps the later one. PurchasesMade is true if either side is true.
	/// </summary>
	private static void MergeMilestoneResults(Milestone milestone, MilestoneResult result1, MilestoneResult result2) {
		result1.AttemptCount = Mathf.Max(result1.AttemptCount, result2.AttemptCount);
		result1.CompletionCount = Mathf.Max(result1.CompletionCount, result2.CompletionCount);
		result1.FirstAttemptTimestamp = result1.FirstAttemptTimestamp < result2.FirstAttemptTimestamp ? result1.FirstAttemptTimestamp : result2.FirstAttemptTimestamp;
		result1.FirstCompletionTimestamp = result1.FirstCompletionTimestamp < result2.FirstCompletionTimestamp ? result1.FirstCompletionTimestamp : result2.FirstCompletionTimestamp;
		result1.HighScore = Mathf.Max(result1.HighScore, result2.HighScore);
		result1.LastAttemptTimestamp = result1.LastAttemptTimestamp > result2.LastAttemptTimestamp ? result1.LastAttemptTimestamp : result2.LastAttemptTimestamp;
		result1.LastCompletionTimestamp = result1.LastCompletionTimestamp > result2.LastCompletionTimestamp ? result1.LastCompletionTimestamp : result2.LastCompletionTimestamp;
		result1.PurchasesMade = result1.PurchasesMade || result2.PurchasesMade;
		result1.StarsEarned = Mathf.Max(result1.StarsEarned, result2.StarsEarned);
		result1.StartCount = Mathf.Max(result1.StartCount, result2.StartCount);
	}
}
