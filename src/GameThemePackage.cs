/*
 * Serializable pair of an endless theme package and a boss theme package, each built with its
 * defaults.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameThemePackage
{
    public EndlessThemePackage endlessThemePackage = new EndlessThemePackage();
    public BossThemePackage bossThemePackage = new BossThemePackage();

    public List<string> GetAllThemes()
    {
        // Copies the endless names, so adding the boss name leaves the endless package's list
        // unchanged.
        List<string> lThemes = new List<string>(endlessThemePackage.themeNames);
        lThemes.Add(bossThemePackage.themeName);
        return lThemes;
    }
}
