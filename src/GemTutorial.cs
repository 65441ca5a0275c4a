/*
 * Pauses play to show the gem tutorial. Closing it grants 5 gems, restores the normal time scale
 * and resumes the SaveMeScreen timer.
 */
using UnityEngine;

public class GemTutorial : UISingletonScreen<GemTutorial>
{
    protected override string m_ScreenName { get { return "GetmTutorialPopup"; } }

    public override void ShowMenu()
    {
        int value = 0;
        // Shows the popup and pauses time only when GetSetting returns false for Currency_Gems;
        // otherwise nothing happens.
        if (!User.Instance.GetSetting("Currency_Gems", out value))
        {
            Time.timeScale = 0;
            base.ShowMenu();
        }
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
    }

    public override void HideMenu()
    {
        base.HideMenu();
        User.Instance.IncrementSettingCloud("Currency_Gems", 5);
        Time.timeScale = 1;
        SaveMeScreen.Instance.ResumeTimer();
    }
}
