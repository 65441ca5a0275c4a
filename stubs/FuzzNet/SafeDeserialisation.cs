// Stand-in for the FuzzNet client SDK: tolerant readers for deserialised JSON values.
using System;
using System.Collections.Generic;
using System.Globalization;

public static class SafeDeserialisation
{
    /// <summary>
    /// Null for a null list; elements that cannot be converted become default(T).
    /// </summary>
    public static T[] SafelyToArray<T>(List<object> list)
    {
        if (list == null)
        {
            return null;
        }
        T[] lArray = new T[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            lArray[i] = Convert<T>(list[i]);
        }
        return lArray;
    }

    /// <summary>
    /// default(T) when the dictionary is null, the key is missing or the value cannot be converted.
    /// </summary>
    public static T GetValueOrDefault<T>(Dictionary<string, object> dict, string key)
    {
        object lValue;
        if (dict == null || !dict.TryGetValue(key, out lValue))
        {
            return default(T);
        }
        return Convert<T>(lValue);
    }

    static T Convert<T>(object lValue)
    {
        if (lValue is T)
        {
            return (T)lValue;
        }
        try
        {
            return (T)System.Convert.ChangeType(lValue, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return default(T);
        }
    }
}
