// Stand-in for UnityEngine.PlayerPrefs: typed key/value preferences kept in a JSON file under Application.persistentDataPath (written on each change).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        static readonly object s_Lock = new object();
        static Store s_Store;
        static string s_LoadedFrom;

        // The file of the current persistent data folder; loaded on first use and again whenever that folder changes.
        static Store Current
        {
            get
            {
                string path = Path.GetFullPath(Path.Combine(Application.PersistentDataFolder(), FileName));
                if (s_Store == null || s_LoadedFrom != path)
                {
                    s_Store = Load(path);
                    s_LoadedFrom = path;
                }
                return s_Store;
            }
        }

        static Store Load(string path)
        {
            if (!File.Exists(path)) return new Store();
            try
            {
                return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), s_Json) ?? new Store();
            }
            catch (JsonException)
            {
                Debug.LogWarning("PlayerPrefs: unreadable file " + path + ", starting empty");
                return new Store();
            }
        }

        static void Write()
        {
            Store store = Current;
            Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom));
            string temp = s_LoadedFrom + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(store, s_Json));
            File.Move(temp, s_LoadedFrom, true);
        }

        // Unity keeps one value per key: setting a key of one type removes it from the others.
        static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            lock (s_Lock)
            {
                Store s = Current;
                s.Ints.Remove(key); s.Floats.Remove(key); s.Strings.Remove(key);
                into[key] = value;
                Write();
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Set(Current.Ints, key, value); }
        public static void SetFloat(string key, float value) { lock (s_Lock) Set(Current.Floats, key, value); }
        public static void SetString(string key, string value) { lock (s_Lock) Set(Current.Strings, key, value ?? ""); }

        public static int GetInt(string key, int defaultValue = 0) { lock (s_Lock) return Current.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (s_Lock) return Current.Floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { lock (s_Lock) return Current.Strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                Store s = Current;
                return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                Store s = Current;
                if (s.Ints.Remove(key) | s.Floats.Remove(key) | s.Strings.Remove(key)) Write();
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Store s = Current;
                s.Ints.Clear(); s.Floats.Clear(); s.Strings.Clear();
                Write();
            }
        }

        /// <summary>
        /// Each set or delete is already on disk, so this only rewrites the same file; Unity keeps
        /// changes in memory until Save or quit.
        /// </summary>
        public static void Save() { lock (s_Lock) Write(); }

        // Forget the cached values so the next access reads the file again (used by StandIn.Platform.Reset).
        internal static void Unload() { lock (s_Lock) { s_Store = null; s_LoadedFrom = null; } }
    }
}
