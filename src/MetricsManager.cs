/*
 * Every method only writes a "[Metrics]" line to the Unity console.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Analytics events, printed to the log.
/// </summary>
public static class MetricsManager
{
    public static void LogEvent(string lEventName, bool lSkipLogLocal, bool lForceSend = false)
    {
        Debug.Log("[Metrics] " + lEventName);
    }

    public static void LogEventWithParameters(string lEventName, Dictionary<string, string> lParameters, bool lSkipLogLocal = false)
    {
        StringBuilder lText = new StringBuilder("[Metrics] " + lEventName);
        // lParameters must not be null, because foreach over a null dictionary throws. For
        // example, "MissionComplete" with Mission=Jump prints "[Metrics] MissionComplete
        // Mission=Jump".
        foreach (KeyValuePair<string, string> lParameter in lParameters)
        {
            lText.Append(" " + lParameter.Key + "=" + lParameter.Value);
        }
        Debug.Log(lText.ToString());
    }

    public static void LogGoogleEvent(string lCategory, string lAction, int lValue)
    {
        // Prints category/action followed by the value.
        Debug.Log("[Metrics] " + lCategory + "/" + lAction + " " + lValue);
    }
}
