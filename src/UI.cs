using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Root of the screens. Besides the menu entry points it follows the game's states to put up the
/// screens of a run (HUD, death, save-me, results), and it hands the back key to the top screen or,
/// while the wait panel is up, to the wait panel's cancel.
/// </summary>
public class UI : SingletonMonoBehaviour<UI>
{
    public delegate void WaitBackButtonPressedDelegate();

    public event WaitBackButtonPressedDelegate OnWaitBackButtonPressed;

    [SerializeField] UIButton m_WaitCancelButton;

    /// <summary>
    /// Distance of the current run; the HUD keeps it.
    /// </summary>
    public float m_Distance;

    Queue<UIScreen> m_EndFlowPages = new Queue<UIScreen>();
    bool m_Paused;
    float m_PausedTimeScale = 1f;

    public HUDEndlessPage GetHUDEndlessPage
    {
        get { return UISingletonScreen<HUDEndlessPage>.Instance; }
    }

    void Start()
    {
        m_WaitCancelButton.onClick.Add(new EventDelegate(_WaitCancelPressed));
        SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += _OnStateBegun;
    }

    public void BeginGame()
    {
        UIScreen.ClearStack(false);
        UISingletonScreen<LoadingScreen>.Instance.ShowMenu();
    }

    public void LoadingEndCallback()
    {
        _ShowMainMenu();
    }

    public void CloudSyncingEndCallback()
    {
        _ShowMainMenu();
    }

    public void DisplayWaitPanelWithCancelButton(bool lShow)
    {
        DisplayPanel("WaitPanel", lShow);
        // While the wait panel is up the back key cancels; afterwards it is the top screen's again.
        if (lShow)
        {
            SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = _WaitCancelPressed;
        }
        else
        {
            UIScreen.ArmBackKey(UIScreen.TopScreen);
        }
    }

    /// <summary>
    /// Shows or hides the panel of that name anywhere under the UI.
    /// </summary>
    public UIPanel DisplayPanel(string lPanelName, bool lShow)
    {
        UIPanel lPanel = UIScreen.FindNamed<UIPanel>(transform, lPanelName);
        if (lPanel == null)
        {
            Debug.LogWarning("[UI] No panel named " + lPanelName);
            return null;
        }
        lPanel.gameObject.SetActive(lShow);
        return lPanel;
    }

    public void DoDoubleGemIAP()
    {
        SingletonMonoBehaviour<User>.Instance.SetSettingCloud("GemDoubler", true);
    }

    public void EndFlowRestartGame(Action lOnRestart)
    {
        lOnRestart();
        _RestartRun();
    }

    /// <summary>
    /// Called once the results have faded to black and the game is back in MainMenu.
    /// </summary>
    public void EndGameCompleteRestartMainMenu()
    {
        _ShowMainMenu();
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(false, Color.black, null);
        // The offers queue themselves; MessageManager shows those ready over the main menu.
        foreach (CanAffordPopup lPopup in GetComponentsInChildren<CanAffordPopup>(true))
        {
            lPopup.CreateMessage();
        }
        foreach (PromoPopup lPromo in GetComponentsInChildren<PromoPopup>(true))
        {
            if (lPromo.ShouldShowNotification())
            {
                lPromo.CreateMessage();
            }
        }
        RateThisApp.RunEnded();
    }

    /// <summary>
    /// Reloads the worn character once a popup has changed it, if the main menu shows it.
    /// </summary>
    public void FrontendCharacterUpdate()
    {
        if (UIScreen.IsScreenInStack(UISingletonScreen<MainMenuScreen>.Instance))
        {
            SingletonMonoBehaviour<CharacterManager>.Instance.ReloadCharacter();
        }
    }

    public UILabel GetLabel(string lLabelName)
    {
        return UIScreen.FindNamed<UILabel>(transform, lLabelName);
    }

    public void SetSprite(UISprite lSprite, string lSpriteName)
    {
        lSprite.spriteName = lSpriteName;
        lSprite.enabled = !string.IsNullOrEmpty(lSpriteName);
    }

    public void Pause()
    {
        if (!m_Paused)
        {
            // Time already frozen by an application pause resumes at normal speed.
            m_PausedTimeScale = Time.timeScale > 0f ? Time.timeScale : 1f;
            m_Paused = true;
        }
        Time.timeScale = 0f;
    }

    /// <summary>
    /// With lRestoreTimeScale false time stays frozen and only the pause is forgotten.
    /// </summary>
    public void Unpause(bool lRestoreTimeScale)
    {
        if (m_Paused && lRestoreTimeScale)
        {
            Time.timeScale = m_PausedTimeScale;
        }
        m_Paused = false;
    }

    public void PauseMenuRestartYesCallback()
    {
        Unpause(true);
        SingletonMonoBehaviour<GameController>.Instance.RunEnd();
        _RestartRun();
    }

    public void PauseMenuExitYesCallback()
    {
        Unpause(true);
        UIScreen.ClearStack(false);
        SingletonMonoBehaviour<GameController>.Instance.RunEnd();
        SingletonMonoBehaviour<GameController>.Instance.ExitGame();
        _ShowMainMenu();
    }

    void _RestartRun()
    {
        UIScreen.ClearStack(false);
        SingletonMonoBehaviour<GameController>.Instance.ExitGame();
        SingletonMonoBehaviour<GameController>.Instance.GameIntro();
    }

    void _ShowMainMenu()
    {
        UIScreen.ClearStack(false);
        UISingletonScreen<MainMenuScreen>.Instance.ShowMenu();
        UISingletonScreen<MainMenuScreen>.Instance.SetSeasonalPackPromoVisible(GetComponentsInChildren<SeasonalPackPromoPopup>(true)[0].ShouldShowNotification());
    }

    void _WaitCancelPressed()
    {
        if (OnWaitBackButtonPressed != null)
        {
            OnWaitBackButtonPressed();
        }
    }

    void _OnStateBegun(GameController.State lOldState, GameController.State lNewState)
    {
        DisplayPanel("HUDBoss", lNewState == GameController.State.Boss);
        switch (lNewState)
        {
        case GameController.State.Intro:
            UIScreen.ClearStack(false);
            GetHUDEndlessPage.ResetRun();
            break;
        case GameController.State.Endless:
            // Back from the save-me or the boss the HUD keeps the run's values; showing it again re-arms the back key.
            GetHUDEndlessPage.ShowMenu();
            break;
        case GameController.State.Boss:
            DisplayPanel("HUDEndless", false);
            UIScreen.ArmBackKey(GetHUDEndlessPage);
            break;
        case GameController.State.Death:
            // The save-me offer waits under the cutscene until the cutscene hides itself.
            UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
            UISingletonScreen<DeathCutsceneScreen>.Instance.ShowMenu();
            break;
        case GameController.State.Result:
            SingletonMonoBehaviour<GameController>.Instance.RunEnd();
            GetHUDEndlessPage.HideMenu();
            _ShowEndFlow();
            break;
        }
    }

    /// <summary>
    /// The end-flow pages that need to show are queued; the results page comes last.
    /// </summary>
    void _ShowEndFlow()
    {
        m_EndFlowPages.Clear();
        if (UISingletonScreen<GoalsEndScreen>.Instance.NeedToShow())
        {
            m_EndFlowPages.Enqueue(UISingletonScreen<GoalsEndScreen>.Instance);
        }
        if (UISingletonScreen<BossUnlockEndScreen>.Instance.NeedToShow())
        {
            m_EndFlowPages.Enqueue(UISingletonScreen<BossUnlockEndScreen>.Instance);
        }
        m_EndFlowPages.Enqueue(UISingletonScreen<ScoreEndFlow>.Instance);
        // The first results point the player at the shop once the buttons are in.
        if (!UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
        {
            UISingletonScreen<ScoreEndFlow>.Instance.StartTutorialStep();
        }
    }

    /// <summary>
    /// Each end-flow page shows once the one before, and whatever it opened, has gone.
    /// </summary>
    void Update()
    {
        if (m_EndFlowPages.Count > 0 && UIScreen.TopScreen == null && SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Result)
        {
            m_EndFlowPages.Dequeue().ShowMenu();
        }
    }
}
