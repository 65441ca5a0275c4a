/*
 * Lists theme names and loads each theme on first request, caching it by index. The cache array is
 * sized from themeNames when first used.
 */
using System;

[Serializable]
public class EndlessThemePackage
{
    public string[] themeNames = { "Town", "Forest" };

    EndlessTheme[] m_Themes;

    public EndlessTheme GetTheme(int lIndex)
    {
        if (m_Themes == null)
            m_Themes = new EndlessTheme[themeNames.Length];
        if (m_Themes[lIndex] == null)
            m_Themes[lIndex] = EndlessTheme.Load(themeNames[lIndex]);
        return m_Themes[lIndex];
    }
}
