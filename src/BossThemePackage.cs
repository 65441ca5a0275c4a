/*
 * Loads the theme named by themeName on first access and reuses that instance afterwards.
 */
using System;

[Serializable]
public class BossThemePackage
{
    public string themeName = "Boss";

    EndlessTheme m_Theme;

    public EndlessTheme theme
    {
        get
        {
            if (m_Theme == null)
                m_Theme = EndlessTheme.Load(themeName);
            return m_Theme;
        }
    }
}
