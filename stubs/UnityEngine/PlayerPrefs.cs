// Stand-in for Unity's PlayerPrefs (engine not available here): kept in the file EnginePlayer.PrefsFile (null: in memory only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        // Read from the file on first use, written on each change.
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                string file = EnginePlayer.PrefsFile;
                if (file == null || !File.Exists(file)) return values;
                try
                {
                    foreach (KeyValuePair<string, string[]> p in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                    {
                        string type = p.Value[0], v = p.Value[1];
                        values[p.Key] = type == "int" ? int.Parse(v, CultureInfo.InvariantCulture)
                            : type == "float" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
                    }
                }
                catch (Exception e) { Debug.LogError("PlayerPrefs - could not read " + file + ": " + e.Message); }
                return values;
            }
        }

        internal static void Unload() { values = null; }

        public static float GetFloat(string key, float defaultValue = 0f) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : ""; }

        /// <summary>
        /// Writes the file on every call, while Unity keeps changes in memory until Save is called
        /// or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }

        public static void Save()
        {
            string file = EnginePlayer.PrefsFile;
            if (file == null) return;
            Dictionary<string, string[]> data = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, object> p in Values)
            {
                string type = p.Value is int ? "int" : p.Value is float ? "float" : "string";
                data[p.Key] = new string[] { type, Convert.ToString(p.Value, CultureInfo.InvariantCulture) };
            }
            File.WriteAllText(file, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
