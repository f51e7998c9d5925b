/*
 * Assigns accounts to experiment groups deterministically. Init indexes experiments by id and
 * resets the cache; before Init, lookups log a warning and return null or an empty list. A
 * non-dynamic experiment reuses the group saved on the account and reassigns only when that group
 * is gone. Otherwise a cached group is used. Failing both, a group is picked by hashing the
 * experiment id and account id into weighted ranges. Each assignment is recorded on the account.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using ClientSDK.Utils;

public static class ExperimentManager {
	/// <summary>
	/// Keyed only by experiment id, not by account, and emptied by Init.
	/// </summary>
	private static Dictionary<string, ExperimentGroup> _groupCache;
	private static Dictionary<string, Experiment> _experiments;

	/// <summary>
	/// Created on the first hash and reused after that.
	/// </summary>
	private static MD5 _md5;

	public static void Init(ExperimentData data) {
		_groupCache = new Dictionary<string, ExperimentGroup>();
		_experiments = new Dictionary<string, Experiment>();

		if (data != null) {
			// For duplicate ids, the later experiment wins.
			foreach (Experiment experiment in data.Experiments) {
				_experiments[experiment.Id] = experiment;
			}
		}
	}

	/// <summary>
	/// Returns a copy, which is empty before Init.
	/// </summary>
	public static List<Experiment> GetExperiments() {
		var experiments = new List<Experiment>();

		if (_experiments == null) {
			Logger.LogWarning("Experiment data is null");
		} else {
			experiments = new List<Experiment>(_experiments.Values);
		}

		return experiments;
	}

	/// <summary>
	/// Returns null when not initialized, when the id is unknown, or when the store's lowercased
	/// enum name is not in AppStores.
	/// </summary>
	public static ExperimentGroup GetExperimentGroup(string experimentId, IAPInterface.AppStore appStore, Account account) {
		ExperimentGroup group = null;

		if (_experiments == null) {
			Logger.LogWarning("Experiment data is null");
			return group;
		}

		if (!_experiments.ContainsKey(experimentId)) {
			Logger.LogWarning("No entry for experiment " + experimentId);
			return group;
		}

		var dynamic = _experiments[experimentId].Dynamic;

		// Look for experiment group
		if (!dynamic && account.PrivateData.ExperimentGroups.ContainsKey(experimentId)) {
			// Check if it's in the list of experiments
			group = _experiments[experimentId].Groups.Find((x) => {
				return x.Id == account.PrivateData.ExperimentGroups[experimentId];
			});

			// If not, it must have been removed after the last save
			if (group == null) {
				var experiment = _experiments[experimentId];
				var appStores = experiment.AppStores;
				if (appStores.Contains(appStore.ToString().ToLower())) {
					// Assign a new one
					group = GetExperimentGroup(experiment, account.Id);
					_groupCache[experimentId] = group;
					account.PrivateData.AddToExperimentGroup(experimentId, group.Id);
				}
			}
		}

		// If dynamically assigned, check the cache
		else if (_groupCache.ContainsKey(experimentId)) {
			group = _groupCache[experimentId];
			account.PrivateData.AddToExperimentGroup(experimentId, group.Id);
		}

		// Else, assign a new one
		else if (_experiments.ContainsKey(experimentId)) {
			var experiment = _experiments[experimentId];
			var appStores = experiment.AppStores;
			if (appStores.Contains(appStore.ToString().ToLower())) {
				group = GetExperimentGroup(experiment, account.Id);
				_groupCache[experimentId] = group;
				account.PrivateData.AddToExperimentGroup(experimentId, group.Id);
			}
		} else {
			Logger.LogWarning("Unable to find experiment for id: " + experimentId);
		}

		return group;
	}

	/// <summary>
	/// Example: weights [30,70] give a total of 100 and ranges [0,30) and [30,100), so index 45
	/// picks the second group.
	/// </summary>
	private static ExperimentGroup GetExperimentGroup(Experiment experiment, string accountId) {
		int totalWeights = 0;

		// calculate the total of all the weights
		foreach (ExperimentGroup g in experiment.Groups) {
			totalWeights += g.Weight;
		}

		// find a number immediately based on the ids
		int index = GetSelectionIndex(experiment.Id, accountId, totalWeights);

		// loop through until index falls in the range
		int currentLocation = 0;
		foreach (ExperimentGroup group in experiment.Groups) {
			currentLocation += group.Weight;
			if (index < currentLocation) {
				return group;
			}
		}

		Logger.LogWarning("Unable to find group for experiment: " + experiment.Id);
		return null;
	}

	/// <summary>
	/// Hashes the UTF-8 bytes of "experimentId.accountId" with MD5 and reads the first four bytes
	/// as an int. The result is its absolute value modulo the total, so the same ids always give
	/// the same index. A total of 0 makes the modulo throw DivideByZeroException.
	/// </summary>
	private static int GetSelectionIndex(string experimentId, string accountId, int totalWeight) {
		var input = experimentId + "." + accountId;
		byte[] inputBytes = Encoding.UTF8.GetBytes(input);

		if (_md5 == null) {
			_md5 = MD5.Create();
		}

		byte[] hashResult = _md5.ComputeHash(inputBytes);
		return Math.Abs(BitConverter.ToInt32(hashResult, 0)) % totalWeight;
	}
}
