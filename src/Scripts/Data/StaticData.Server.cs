using ClientSDK.Configs;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The server side of StaticData: fetches the server's copies of the data files, keeps them (gzipped)
/// in LocalStorage where GetDataFile looks first, and flags a refresh when they changed.
/// </summary>
public partial class StaticData
{
	// Data files the server may override: id and resource folder, as PopulateData reads them.
	private static readonly string[,] SERVER_FILES = {
		{ "game_settings",			"Settings" },
		{ "products",				"Products" },
		{ "puzzles",				"COGS" },
		{ "motds",					"MOTDs" },
		{ "achievements",			"Achievements" },
		{ "iap_bonus_experiment",	"BonusIAPExperiment" },
	};

	// Numbered data files (root_0001, root_0002...): root and resource folder, fetched a folder at once.
	private static readonly string[,] SERVER_FILE_SETS = {
		{ "bguide",			"BoardGuides" },
		{ "offer",			"Offers" },
		{ "timed_event",	"TimedEvents" },
	};

	bool _checkingServer;

	private IEnumerator LoadStaticDataFromServer()
	{
		if (_checkingServer || DragonAcademyController.APIConnection == null) {
			yield break;
		}
		_checkingServer = true;

		ServicesConfig config = DragonAcademyController.APIConnection.Config;
		Dictionary<string, string> files = new Dictionary<string, string>();		// id -> json, null when the server has none
		Dictionary<string, List<string>> sets = new Dictionary<string, List<string>>();
		bool reached = true;

		for (int i = 0; i < SERVER_FILES.GetLength(0) && reached; i++) {
			var call = new RailsGetConfigsWebRequest(config, SERVER_FILES[i, 1] + "/" + SERVER_FILES[i, 0]).Send<JsonData>();
			while (!call.Done) {
				yield return null;
			}
			reached = call.HasResponse || call.Error.StatusCode == HttpStatusCode.NotFound;
			files[SERVER_FILES[i, 0]] = call.HasResponse ? Json.GetJsonString(call.Response) : null;
		}

		for (int i = 0; i < SERVER_FILE_SETS.GetLength(0) && reached; i++) {
			var call = new RailsGetConfigsWebRequest(config, SERVER_FILE_SETS[i, 1]).Send<JsonData[]>();
			while (!call.Done) {
				yield return null;
			}
			reached = call.HasResponse || call.Error.StatusCode == HttpStatusCode.NotFound;
			List<string> set = new List<string>();
			if (call.HasResponse) {
				foreach (JsonData data in call.Response) {
					set.Add(Json.GetJsonString(data));
				}
			}
			sets[SERVER_FILE_SETS[i, 0]] = set;
		}

		_checkingServer = false;
		if (!reached) {
			Logger.LogWarning("StaticData: server data not reached, keeping the data we have");
			yield break;
		}

		// Nothing to do when the server sends what we last stored.
		string hash = HashDownloads(files, sets);
		LocalStorage ls = LocalStorage.Instance;
		if (ls.LoadString(DL_RECORD, null) == hash) {
			yield break;
		}

		foreach (var file in files) {
			if (file.Value != null) {
				ls.StoreString(DL_PREPEND + file.Key, GZip.Compress(file.Value));
			}
			else {
				DeleteFile(file.Key);
			}
		}
		foreach (var set in sets) {
			DeleteFiles(set.Key);
			for (int i = 0; i < set.Value.Count; i++) {
				ls.StoreString(DL_PREPEND + set.Key + "_" + (i + 1).ToString("D4"), GZip.Compress(set.Value[i]));
			}
		}
		ls.StoreString(DL_RECORD, hash);

		// PopulateData picks the new data up at the next scene change (ConditionallyRefresh).
		_hasPending = true;
	}

	private static string HashDownloads(Dictionary<string, string> files, Dictionary<string, List<string>> sets)
	{
		StringBuilder all = new StringBuilder();
		foreach (var file in files) {
			all.Append(file.Key).Append('\n').Append(file.Value).Append('\n');
		}
		foreach (var set in sets) {
			all.Append(set.Key).Append('\n').Append(string.Join("\n", set.Value.ToArray())).Append('\n');
		}
		using (MD5 md5 = MD5.Create()) {
			return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(all.ToString()))).Replace("-", "");
		}
	}
}
