using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The debug tool: logging, and the toggles and functions other code lists in its menu by id.
/// </summary>
public class MoonBug : MonoBehaviour
{
    public enum eBehaviors
    {
        PreventStop = 0,
    }

    public eBehaviors m_State;

    static Dictionary<int, string> s_Entries = new Dictionary<int, string>();
    static int s_LastId;

    public static void Log(string lMessage)
    {
        Debug.Log(lMessage);
    }

    public static void Log(string lMessage, bool lOnScreen)
    {
        Debug.Log(lMessage);
    }

    public static void LogWarning(string lMessage)
    {
        Debug.LogWarning(lMessage);
    }

    public static void LogWarning(string lMessage, bool lOnScreen)
    {
        Debug.LogWarning(lMessage);
    }

    public static void LogError(string lMessage)
    {
        Debug.LogError(lMessage);
    }

    /// <summary>
    /// An id of -1 asks for a new one; the id is returned.
    /// </summary>
    public static int AddToggle(int lId, string lLabel, bool lInitialState, Action<bool> lOnToggle)
    {
        if (lId < 0)
        {
            lId = ++s_LastId;
        }
        s_Entries[lId] = lLabel;
        return lId;
    }

    public static void RemoveToggle(int lId)
    {
        s_Entries.Remove(lId);
    }

    public static void RemoveFunction(int lId)
    {
        s_Entries.Remove(lId);
    }
}
