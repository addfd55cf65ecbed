// Stand-in for UnityEngine.PlayerPrefs: saved to a text file (env PLAYERPREFS_FILE, default ./playerprefs.txt) so progress survives a restart (engine not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string loadedPath;

        static string Path
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                return string.IsNullOrEmpty(env) ? System.IO.Path.GetFullPath("playerprefs.txt") : env;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path;
                if (path == loadedPath) return values;
                values.Clear();
                loadedPath = path;
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Unescape(parts[1]), raw = Unescape(parts[2]);
                        switch (parts[0])
                        {
                            case "int": if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) values[key] = i; break;
                            case "float": if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) values[key] = f; break;
                            case "string": values[key] = raw; break;
                        }
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        /// <summary>
        /// Writes the emptied file at once, like every setter here.
        /// </summary>
        public static void DeleteAll() { Values.Clear(); Save(); }

        /// <summary>
        /// Every set rewrites the whole file at once in this stub; Unity keeps changes in memory
        /// until Save is called or the app quits normally.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                string raw = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(raw)).Append('\n');
            }
            string dir = System.IO.Path.GetDirectoryName(loadedPath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(loadedPath, sb.ToString(), new UTF8Encoding(false));
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
