// Plain stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values set but not saved are dropped when the engine resets, because the next read
        /// reloads the file. In Unity, set values stay in memory across scene loads.
        /// </summary>
        static Dictionary<string, JsonElement> _values;
        /// <summary>A fresh scene is a fresh start: the values are read from disk again.</summary>
        static PlayerPrefs() { Engine.Resetting += () => _values = null; }
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, JsonElement>();
                if (File.Exists(FilePath))
                {
                    try { _values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? _values; }
                    catch (JsonException) { }
                }
                return _values;
            }
        }

        static void Set(string key, object value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static void Save()
        {
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Values));
            File.Move(tmp, FilePath, true);
        }
    }
}
