// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Int, float and string values live in three dictionaries read lazily from the JSON file. A
    /// set first removes the key from all three, so each key holds one type. Only Save writes the
    /// file.
    /// </summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string _loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Loaded on first use, and again when the persistent folder changes.
        private static Store Prefs
        {
            get
            {
                if (_store == null || _loadedFrom != FilePath)
                {
                    _loadedFrom = FilePath;
                    _store = File.Exists(_loadedFrom) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_loadedFrom)) : new Store();
                }
                return _store;
            }
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Prefs.Int[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            Prefs.Float[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Prefs.String[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.Int.TryGetValue(key, out int v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.String.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            return Prefs.Int.ContainsKey(key) || Prefs.Float.ContainsKey(key) || Prefs.String.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Prefs.Int.Remove(key);
            Prefs.Float.Remove(key);
            Prefs.String.Remove(key);
        }

        public static void Save()
        {
            Store prefs = Prefs;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        // Forgets what was not saved, as a restarted app would.
        internal static void Reset()
        {
            _store = null;
        }
    }
}
