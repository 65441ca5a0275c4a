/// <summary>
/// One-off tutorial on the results screen that points the player at the shop. It counts as done
/// once it has been shown and closed.
/// </summary>
public class PurchaseTutorial : UISingletonScreen<PurchaseTutorial>
{
    const string COMPLETE_SETTING = "PurchaseTutorialComplete";

    protected override string m_ScreenName { get { return "PurchaseTutorial"; } }

    public bool IsTutorialComplete()
    {
        bool lComplete;
        User.Instance.GetSetting(COMPLETE_SETTING, out lComplete);
        return lComplete;
    }

    public void SetupTutorialUI()
    {
        if (!IsTutorialComplete() && !IsScreenActive)
        {
            ShowMenu();
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();
        User.Instance.SetSettingCloud(COMPLETE_SETTING, true);
    }
}
