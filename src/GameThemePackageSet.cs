/*
 * Serializable list of theme packages; a new set holds one default package.
 */
using System;

[Serializable]
public class GameThemePackageSet
{
    public GameThemePackage[] gameThemePackages = { new GameThemePackage() };
}
