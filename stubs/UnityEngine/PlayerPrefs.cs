// Stand-in for UnityEngine.PlayerPrefs: keyed values kept in memory and, for the Player, in a
// JSON file (PlayerPrefs.FilePath) so that a later run finds them.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefsException : System.Exception { public PlayerPrefsException(string m) : base(m) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string s_FilePath;

        /// <summary>The file the values are kept in; null keeps them in memory only.</summary>
        public static string FilePath
        {
            get => s_FilePath;
            set
            {
                s_FilePath = value;
                s_Values = new Dictionary<string, object>();
                if (value != null && File.Exists(value))
                {
                    var loaded = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(value));
                    foreach (var kv in loaded)
                        s_Values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (float)d : kv.Value;
                }
            }
        }

        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetFloat(string key, float value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void DeleteKey(string key) { s_Values.Remove(key); }
        public static void DeleteAll() { s_Values.Clear(); }
        /// <summary>
        /// Only this call writes the file. Unity also writes modified preferences on its own when
        /// the application quits, which this stub never does.
        /// </summary>
        public static void Save()
        {
            if (s_FilePath == null) return;
            File.WriteAllText(s_FilePath, JsonConvert.SerializeObject(s_Values));
        }
    }
}
