// Stand-in for the Unity engine: PlayerPrefs, kept in memory and saved to PlayerPrefs.txt in the persistent data path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        internal static void Reload()
        {
            s_Values = null;
        }

        // One line per key: key, type letter (s, i, f) and value, tab separated and escaped.
        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string lLine in File.ReadAllLines(FilePath))
                        {
                            string[] lParts = lLine.Split('\t');
                            if (lParts.Length == 3)
                            {
                                s_Values[Unescape(lParts[0])] = Parse(lParts[1], Unescape(lParts[2]));
                            }
                        }
                    }
                }
                return s_Values;
            }
        }

        private static object Parse(string lType, string lValue)
        {
            if (lType == "i")
            {
                return int.Parse(lValue, CultureInfo.InvariantCulture);
            }
            if (lType == "f")
            {
                return float.Parse(lValue, CultureInfo.InvariantCulture);
            }
            return lValue;
        }

        private static string Escape(string lText)
        {
            return lText.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string lText)
        {
            StringBuilder lResult = new StringBuilder();
            for (int i = 0; i < lText.Length; i++)
            {
                char c = lText[i];
                if (c == '\\' && i + 1 < lText.Length)
                {
                    c = lText[++i];
                    c = c == 't' ? '\t' : (c == 'n' ? '\n' : (c == 'r' ? '\r' : c));
                }
                lResult.Append(c);
            }
            return lResult.ToString();
        }

        private static T Get<T>(string lKey, T lDefault)
        {
            object lValue;
            return Values.TryGetValue(lKey, out lValue) && lValue is T ? (T)lValue : lDefault;
        }

        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        /// <summary>
        /// Only this call writes the file here; Unity also writes the prefs to disk when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            StringBuilder lText = new StringBuilder();
            foreach (KeyValuePair<string, object> lPair in Values)
            {
                string lType = lPair.Value is int ? "i" : (lPair.Value is float ? "f" : "s");
                string lValue = Convert.ToString(lPair.Value, CultureInfo.InvariantCulture);
                lText.Append(Escape(lPair.Key)).Append('\t').Append(lType).Append('\t').Append(Escape(lValue)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, lText.ToString());
        }
    }
}
