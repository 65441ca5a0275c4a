/*
 * Pressing Start hides the menu and hands over to GameController's intro. The two badge methods
 * only switch their GameObjects on or off.
 */
using UnityEngine;

public class MainMenuScreen : UISingletonScreen<MainMenuScreen>
{
    [SerializeField] GameObject m_StarterPackPromoBadge;
    [SerializeField] GameObject m_SeasonalPackPromoBadge;

    protected override string m_ScreenName { get { return "MainMenu"; } }

    public void OnStartPressed()
    {
        HideMenu();
        SingletonMonoBehaviour<GameController>.Instance.GameIntro();
    }

    void Update()
    {
        // User's cloud handling runs each frame only while this menu is the top screen, so it
        // pauses while any screen is shown over it.
        if (TopScreen == this)
        {
            User.Instance.HandleCloudAction();
        }
    }

    public void SetStarterPackPromoVisible(bool lVisible)
    {
        m_StarterPackPromoBadge.SetActive(lVisible);
    }

    public void SetSeasonalPackPromoVisible(bool lVisible)
    {
        m_SeasonalPackPromoBadge.SetActive(lVisible);
    }

    /// <summary>
    /// The main menu is the bottom screen, back does not close it.
    /// </summary>
    protected override void BackButton()
    {
    }
}
