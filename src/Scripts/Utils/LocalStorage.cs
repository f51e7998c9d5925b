/*
 * Singleton PlayerPrefs wrapper that prefixes keys and keeps a JSON list of the keys it has
 * written, so DeleteAll removes only its own entries. Every store or delete rewrites and saves
 * that list. Loads and HasKey read PlayerPrefs directly without consulting the list.
 */
using System.Collections.Generic;

using UnityEngine;

using JsonFx.Json;

using ClientSDK.Renrevel;

namespace ClientSDK.Utils {
	public class LocalStorage : APICache {
		private static readonly string PREFIX = "FentaRio.Data.";
		private static readonly string KEYLIST_KEY = "FentaRio.Keys";

		private static readonly LocalStorage _instance = new LocalStorage();
		public static LocalStorage Instance {
			get { return _instance; }
		}

		/// <summary>
		/// Serialized as a JSON array through Values and rebuilt through the string[] constructor.
		/// </summary>
		public class KeySet : HashSet<string> {
			[JsonConstructor]
			public KeySet(string[] keys) : base(keys) { }

			public KeySet() { }

			[JsonValue]
			public List<string> Values() {
				return new List<string>(this);
			}
		}

		private KeySet _keyList;

		private void LoadKeyList() {
			if (PlayerPrefs.HasKey(KEYLIST_KEY)) {
				_keyList = Json.GetObjectFromJson<KeySet>(PlayerPrefs.GetString(KEYLIST_KEY));
			}
		}

		private void StoreKeyList() {
			PlayerPrefs.SetString(KEYLIST_KEY, Json.GetJsonString(_keyList));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Loads the list on first use; if none is stored, it creates an empty list and persists
		/// it.
		/// </summary>
		private KeySet KeyList {
			get {
				if (_keyList == null) {
					LoadKeyList();
					if (_keyList == null) {
						_keyList = new KeySet();
						StoreKeyList();
					}
				}

				return _keyList;
			}
		}

		public void StoreString(string key, string value) {
			KeyList.Add(key);
			PlayerPrefs.SetString(PREFIX + key, value);
			// The PlayerPrefs.Save inside StoreKeyList also flushes the value just set.
			StoreKeyList();
		}

		public void StoreInt(string key, int value) {
			KeyList.Add(key);
			PlayerPrefs.SetInt(PREFIX + key, value);
			StoreKeyList();
		}

		public void StoreFloat(string key, float value) {
			KeyList.Add(key);
			PlayerPrefs.SetFloat(PREFIX + key, value);
			StoreKeyList();
		}

		public void StoreObject(string key, object value) {
			string json = Json.GetJsonString(value);
			StoreString(key, json);
		}

		public string LoadString(string key, string defaultValue=null) {
			return PlayerPrefs.GetString(PREFIX + key, defaultValue);
		}

		public int LoadInt(string key, int defaultValue=0) {
			return PlayerPrefs.GetInt(PREFIX + key, defaultValue);
		}

		public float LoadFloat(string key, float defaultValue=0) {
			return PlayerPrefs.GetFloat(PREFIX + key, defaultValue);
		}

		/// <summary>
		/// Returns null when the key is absent.
		/// </summary>
		public T LoadObject<T>(string key) where T : class {
			if (!HasKey(key)) {
				return null;
			}

			return Json.GetObjectFromJson<T>(LoadString(key));
		}

		public bool HasKey(string key) {
			return PlayerPrefs.HasKey(PREFIX + key);
		}

		public void DeleteKey(string key) {
			KeyList.Remove(key);
			PlayerPrefs.DeleteKey(PREFIX + key);
			StoreKeyList();
		}

		/// <summary>
		/// Only listed keys are deleted, so entries written directly to PlayerPrefs, such as
		/// "account", remain.
		/// </summary>
		public void DeleteAll() {
			foreach (string key in KeyList) {
				PlayerPrefs.DeleteKey(PREFIX + key);
			}
			KeyList.Clear();
			StoreKeyList();
		}
	}
}
