// Stand-in for UnityEngine.PlayerPrefs (Unity is not run here): a key/value store saved to a file in
// Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values = new Dictionary<string, object>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            s_values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_values));
        }

        /// <summary>
        /// Every set and delete writes the file at once, unlike Unity, which keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { s_values[key] = value; Save(); }

        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_values.Remove(key); Save(); }
        public static void DeleteAll() { s_values.Clear(); Save(); }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, (long)value); }
        public static void SetFloat(string key, float value) { Set(key, (double)value); }

        public static string GetString(string key, string defaultValue = "")
        {
            return s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return s_values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return s_values.TryGetValue(key, out object v) && v is double d ? (float)d : defaultValue;
        }
    }
}
