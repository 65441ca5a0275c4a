/*
 * Names a theme by its index in an EndlessThemePackage, a sub-theme by its index within that
 * theme, and whether it marks a transition. Its methods resolve those indices against a package.
 */
using System;
using ResourceMan;

[Serializable]
public class EndlessThemeDescriptor
{
    public int themeIndex;
    public int subThemeIndex;
    public bool isTransition;

    public static EndlessThemeDescriptor CreateTheme(int lThemeIndex, int lSubThemeIndex, bool lIsTransition)
    {
        EndlessThemeDescriptor lDescriptor = new EndlessThemeDescriptor();
        lDescriptor.themeIndex = lThemeIndex;
        lDescriptor.subThemeIndex = lSubThemeIndex;
        lDescriptor.isTransition = lIsTransition;
        return lDescriptor;
    }

    public bool IsValidForThemePackage(EndlessThemePackage lPackage)
    {
        // Short-circuiting checks the theme index before GetTheme uses it, so an out-of-range
        // theme returns false instead of throwing.
        return themeIndex >= 0 && themeIndex < lPackage.themeNames.Length && subThemeIndex >= 0 && subThemeIndex < GetTheme(lPackage).subThemes.Length;
    }

    public EndlessTheme GetTheme(EndlessThemePackage lPackage)
    {
        return lPackage.GetTheme(themeIndex);
    }

    public EndlessSubTheme GetSubTheme(EndlessThemePackage lPackage)
    {
        return GetTheme(lPackage).subThemes[subThemeIndex];
    }

    public Context GetThemeContext(EndlessThemePackage lPackage)
    {
        return ResMan.Instance.GetThemeContext(lPackage.themeNames[themeIndex]);
    }
}
