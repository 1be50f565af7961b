// Stand-in for UnityEngine.PlayerPrefs: int and float values kept in playerprefs.json in the data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
        }

        static Store s_Store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Store Data
        {
            get
            {
                if (s_Store == null)
                    s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return s_Store;
            }
        }

        public static int GetInt(string key, int defaultValue) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
        /// <summary>
        /// Each set writes the whole file at once, whereas Unity keeps changes in memory until Save
        /// or quitting.
        /// </summary>
        public static void SetInt(string key, int value) { Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Data.floats[key] = value; Save(); }

        static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store)); }

        internal static void Reload() { s_Store = null; }
    }
}
