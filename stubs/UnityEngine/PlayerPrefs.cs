// Stand-in for UnityEngine.PlayerPrefs (the engine is not available here): settings kept in a file under Application.persistentDataPath, read on first use and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        public static int GetInt(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        private static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string file = FilePath;
                if (values != null && loadedFrom == file)
                    return values;
                values = new Dictionary<string, object>();
                loadedFrom = file;
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3)
                            continue;
                        string key = Decode(parts[1]);
                        if (parts[0] == "i")
                            values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                        else if (parts[0] == "f")
                            values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                        else
                            values[key] = Decode(parts[2]);
                    }
                }
                return values;
            }
        }

        // One line per key: kind (i, f or s), key and value, tab-separated; key and string values in base64.
        private static void Set(string key, object value)
        {
            Values[key] = value;
            var text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string data = kind == "s" ? Encode((string)pair.Value) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                text.Append(kind).Append('\t').Append(Encode(pair.Key)).Append('\t').Append(data).Append('\n');
            }
            // The whole cache is rewritten to the file on each Set; Unity instead keeps changes in
            // memory and writes them to disk on application quit or when PlayerPrefs.Save is
            // called.
            File.WriteAllText(loadedFrom, text.ToString());
        }

        private static string Encode(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
        }

        private static string Decode(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        internal static void ClearCache()
        {
            values = null;
        }
    }
}
