// Stand-in for the Anti-Cheat Toolkit's ObscuredPrefs: typed values kept in PlayerPrefs (bool as int, long as text).
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// In this stub keys and values go into PlayerPrefs as they are, unlike the Anti-Cheat
    /// Toolkit's ObscuredPrefs, which stores them encrypted.
    /// </summary>
    public static class ObscuredPrefs
    {
        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static int GetInt(string key)
        {
            return PlayerPrefs.GetInt(key, 0);
        }

        public static long GetLong(string key)
        {
            long lValue;
            return long.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : 0L;
        }

        public static float GetFloat(string key)
        {
            return PlayerPrefs.GetFloat(key, 0f);
        }

        public static bool GetBool(string key)
        {
            return GetInt(key) != 0;
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public static void SetLong(string key, long value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        public static void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }
    }
}
