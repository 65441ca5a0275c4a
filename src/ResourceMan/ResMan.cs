/*
 * Keeps one Context per theme, built from that theme's index text, and loads assets by prefixing a
 * path with the context's folder. GetThemeContext loads an index on its first request for a theme.
 * LoadObjectWithContext logs an error for a path missing from the index but still loads it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ResourceMan
{
    /// <summary>
    /// Loads assets through Resources by context. Each theme has an index (Themes/theme/Index.txt,
    /// one asset name a line) naming what its folder holds.
    /// </summary>
    public class ResMan
    {
        public static ResMan Instance { get; set; }

        bool m_LogLoads;
        Dictionary<string, Context> m_Themes = new Dictionary<string, Context>();

        public ResMan(bool lLogLoads)
        {
            m_LogLoads = lLogLoads;
        }

        public void LoadThemeIndex(string lTheme, object lPreloadedContainer)
        {
            // A TextAsset passed in is used as is; anything else, null included, makes it load the
            // index from Resources.
            TextAsset lIndex = lPreloadedContainer as TextAsset;
            if (lIndex == null)
                lIndex = Resources.Load("Themes/" + lTheme + "/Index") as TextAsset;

            Context lContext = new Context();
            lContext.theme = lTheme;
            lContext.assets = new List<string>();
            // Splitting on both '\n' and '\r' with empty entries removed handles either line
            // ending, so "a\r\nb" gives a and b.
            foreach (string lLine in lIndex.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                lContext.assets.Add(lLine.Trim());
            // Loading the same theme again replaces its earlier context.
            m_Themes[lTheme] = lContext;
        }

        public Context GetThemeContext(string lTheme)
        {
            if (!m_Themes.ContainsKey(lTheme))
                LoadThemeIndex(lTheme, null);
            return m_Themes[lTheme];
        }

        public T LoadObjectWithContext<T>(Context lContext, string lPath) where T : UnityEngine.Object
        {
            // A null context loads lPath from the Resources root; theme "Boss" with path "Rock"
            // gives "Themes/Boss/Rock".
            string lFullPath = lContext == null ? lPath : lContext.folder + lPath;
            // The index is checked against lPath without the folder.
            if (lContext != null && lContext.assets != null && !lContext.assets.Contains(lPath))
                Debug.LogError("[ResMan] " + lPath + " is not in the index of " + lContext.theme);
            if (m_LogLoads)
                Debug.Log("[ResMan] Loading " + lFullPath);
            return Resources.Load(lFullPath, typeof(T)) as T;
        }
    }
}
