// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static Store store;
        static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store s { get { if (store == null) Load(); return store; } }

        internal static void Load() =>
            store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
        public static void Save() => File.WriteAllText(file, JsonConvert.SerializeObject(s, Formatting.Indented));

        static void Set<T>(Dictionary<string, T> d, string key, T value)
        {
            DeleteKey(key);
            d[key] = value;
            // Unity writes prefs to disk only on Save or when the application quits, but this stub
            // rewrites the JSON file after every SetInt, SetFloat or SetString.
            Save();
        }
        public static void SetInt(string key, int value) => Set(s.ints, key, value);
        public static void SetFloat(string key, float value) => Set(s.floats, key, value);
        public static void SetString(string key, string value) => Set(s.strings, key, value);
        public static int GetInt(string key, int defaultValue = 0) => s.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => s.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => s.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
        public static void DeleteKey(string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }
    }
}
