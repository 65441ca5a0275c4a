/*
 * Init reloads the strings for m_Language and then fires LoadLanguageCallback, so listeners can
 * read the new text. Before Init has run, the dictionary is empty and every lookup returns its
 * key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Strings of the current language, read from Resources/Localisation/&lt;Language&gt;.txt: one
/// "Key=Value" a line, "\n" in a value is a line break. A key with no string reads as itself.
/// </summary>
public class LocalisationManager : SingletonMonoBehaviour<LocalisationManager>
{
    [SerializeField] string m_Language = "English";

    public Action LoadLanguageCallback;

    Dictionary<string, string> m_Strings = new Dictionary<string, string>();

    static readonly Dictionary<string, string> s_2CharCodes = new Dictionary<string, string>()
    {
        { "English", "en" }, { "French", "fr" }, { "German", "de" }, { "Spanish", "es" }, { "Italian", "it" }, { "Portuguese", "pt" }
    };

    public string CurrentLanguage
    {
        get { return m_Language; }
    }

    public void Init()
    {
        m_Strings.Clear();
        TextAsset lFile = Resources.Load("Localisation/" + m_Language) as TextAsset;
        // A CRLF file leaves '\r' on each line; TrimEnd('\r') strips it from values, and Trim
        // strips it from keys.
        string[] lLines = lFile.text.Split('\n');
        for (int i = 0; i < lLines.Length; ++i)
        {
            int lSplit = lLines[i].IndexOf('=');
            // A line with no '=' or with '=' first is skipped. Any later '=' stays in the value.
            if (lSplit > 0)
            {
                // If a key appears twice, the later line overwrites the earlier one.
                m_Strings[lLines[i].Substring(0, lSplit).Trim()] = lLines[i].Substring(lSplit + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }

        if (LoadLanguageCallback != null)
        {
            LoadLanguageCallback();
        }
    }

    public string GetLocalisation(string lKey)
    {
        string lValue;
        if (m_Strings.TryGetValue(lKey, out lValue))
        {
            return lValue;
        }
        return lKey;
    }

    public string GetLocalisation(LocalisationEnum lKey)
    {
        return GetLocalisation(lKey.ToString());
    }

    public string GetLocalisationAs2CharCode()
    {
        string lCode;
        if (s_2CharCodes.TryGetValue(m_Language, out lCode))
        {
            return lCode;
        }
        // A language missing from the table reports "en".
        return "en";
    }
}
