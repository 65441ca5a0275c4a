/// <summary>
/// Remembers whether the player has answered the rate-the-app prompt.
/// </summary>
public static class RateThisApp
{
    const string RATED_SETTING = "RateThisApp_Rated";

    public static void UserHasRated()
    {
        User.Instance.SetSetting(RATED_SETTING, true);
    }
}
