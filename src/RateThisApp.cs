/// <summary>
/// Remembers whether the player has answered the rate-the-app prompt, and asks after each run until then.
/// </summary>
public static class RateThisApp
{
    const string RATED_SETTING = "RateThisApp_Rated";

    public static void UserHasRated()
    {
        User.Instance.SetSetting(RATED_SETTING, true);
    }

    public static void RunEnded()
    {
        bool lRated;
        if (!User.Instance.GetSetting(RATED_SETTING, out lRated) || !lRated)
        {
            MessageScreens.MessageManager.Instance.CreateMessage("RateThisApp");
        }
    }
}
