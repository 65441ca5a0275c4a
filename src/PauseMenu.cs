/*
 * Shows the pause screen over gameplay. ShowMenu hides the resume and crack panels and the HUD for
 * the current GameController state, pauses through UiInstance, points the back button at
 * PauseMenuBackCallback and swaps the screen sleep timeout for the system setting.
 * PauseMenuBackCallback reverses this: HideMenu restores the timeout, the matching HUD is shown
 * again and the game unpauses. A frame after showing, the daily-word section is filled from
 * LetterPickupManager. While the screen is active, Update refreshes the daily countdown and
 * toggles the restart button from the user's cloud state.
 */
using UnityEngine;
using System;
using FuzzNetClient.Store.Core;

public class PauseMenu : UISingletonScreen<PauseMenu>
{
    [SerializeField] UILabel m_PromoPriceTag;

    [SerializeField] GameObject m_LayoutRootPromo;
    [SerializeField] GameObject m_LayoutRootDefault;

    [SerializeField] GameObject m_RestartButton;

    [Header("- Old -")]
    [SerializeField] UILabel m_DailyTimer;
    [SerializeField] UILabel m_DailyComplete;
    [SerializeField] DailyWordDisplay m_DailyWord;
    [SerializeField] GameObject m_DailyAvailable;
    [SerializeField] GameObject m_DailyUnavailable;
    [SerializeField] GameObject m_TutorialRoot;

    StoreItem m_PromoStoreItem = null;

    protected override string m_ScreenName
    {
        get
        {
            return "PauseInternal";
        }
    }

    int m_SleepTimeoutPrevious;

    public override void ShowMenu()
    {
        InitialisePromoItem();

        base.ShowMenu();
        DisplayPanel("Resume", false);
        DisplayPanel("Crack", false);

        SingletonMonoBehaviour<ScreenFade>.Instance.ResetAll();

        // The same Endless check in PauseMenuBackCallback re-shows whichever HUD is hidden here,
        // so the two branches must stay matched.
        if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            DisplayPanel("HUDEndless", false);
        }
        else
        {
            DisplayPanel("HUDBoss", false);
        }

        DisplayPanel("Pause", true);

        m_TutorialRoot.SetActive(false);

        // The exit dialog's cancel delegate sets this same callback again.
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuBackCallback;

        UiInstance.Pause();

        // The previous timeout is saved for HideMenu to restore; a second ShowMenu before HideMenu
        // would overwrite it with SystemSetting.
        m_SleepTimeoutPrevious = Screen.sleepTimeout;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        if (m_DailyWord == null)
        {
            // need a reference so it catches the endless word completion event
            m_DailyWord = GetComponentInChildren<DailyWordDisplay>();
        }

        // All four daily widgets start hidden so that exactly one of available/unavailable, and at
        // most one of complete/timer, ends up visible.
        m_DailyAvailable.SetActive(false);
        m_DailyUnavailable.SetActive(false);
        m_DailyTimer.gameObject.SetActive(false);
        m_DailyComplete.gameObject.SetActive(false);

        // A null or empty word counts as no daily word; otherwise the word and progress are shown,
        // and TodayComplete picks the complete label over the countdown.
        if (string.IsNullOrEmpty(LetterPickupManager.Instance.CurrentWord))
        {
            // no daily word available
            m_DailyUnavailable.SetActive(true);
        }
        else
        {
            m_DailyAvailable.SetActive(true);
            m_DailyWord.SetWord(LetterPickupManager.Instance.CurrentWord, LetterPickupManager.Instance.Progress);
            if (LetterPickupManager.Instance.TodayComplete)
            {
                m_DailyComplete.gameObject.SetActive(true);
            }
            else
            {
                m_DailyTimer.gameObject.SetActive(true);
            }
        }
    }

    public override void HideMenu()
    {
        // Restores the sleep timeout saved in ShowMenu.
        Screen.sleepTimeout = m_SleepTimeoutPrevious;

        // Undoes the tutorial hiding done in ShowMenu.
        m_TutorialRoot.SetActive(true);
        base.HideMenu();
    }

    protected override void BackButton()
    {
        PauseMenuBackCallback();
    }

    /// <summary>
    /// Reached both from BackButton and through GameController.BackButtonFN; HideMenu runs first,
    /// then the HUD for the current state is shown and the game unpaused.
    /// </summary>
    public void PauseMenuBackCallback()
    {
        Debug.Log("[AdvertTest] Pause menu Exit");

        HideMenu();

        if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            DisplayPanel("HUDEndless", true);
        }
        else
        {
            DisplayPanel("HUDBoss", true);
        }


        UiInstance.Unpause(true);
    }

    public void PauseMenuRestartCallback()
    {
        Message.Instance.DisplayYesNoMessage(
                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Restart"),
                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("RestartMessage"),
                        UiInstance.PauseMenuRestartYesCallback);
    }

    /// <summary>
    /// Cancelling clears all toasts and routes the back button to this menu again.
    /// </summary>
    public void PauseMenuExitCallback()
    {
        Message.Instance.DisplayYesNoMessage(
                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Quit"),
                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("QuitMessage"),
                        UiInstance.PauseMenuExitYesCallback,
                        delegate
                        {
                            SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
                            SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuBackCallback;
                        });
    }

    public void PauseMenuSettingsCallback()
    {
        SettingsScreen.Instance.ShowMenu();
    }

    public void Update()
    {
        // Nothing updates while the screen is inactive; when active, the countdown text is
        // rewritten every frame.
        if (IsScreenActive == true)
        {
            if (m_DailyTimer != null)
            {
                m_DailyTimer.text = LetterPickupManager.Instance.GetDailyChallengeTimeRemain();
            }

            // If we've got cloud issues, refresh the pause menu buttons
            if (UIScreen.TopScreen == this)
            {
                // Only checked while this screen is on top, so a screen opened over it leaves the
                // button as it was; restart shows only when no cloud action is pending.
                bool ready = SingletonMonoBehaviour<User>.Instance.CloudActionRequired == eCloudActionRequired.None;
                // SetActive is called only when the state actually changes.
                if (ready != m_RestartButton.activeSelf)
                {
                    m_RestartButton.SetActive(ready);
                }
            }
        }
    }

    /// <summary>
    /// Used on show and after a promo purchase; always leaves the default layout visible and the
    /// promo layout hidden.
    /// </summary>
    private void InitialisePromoItem()
    {
        m_LayoutRootPromo.SetActive(false);
        m_LayoutRootDefault.SetActive(true);
    }

    public void PauseMenuBuyPromoCallback()
    {        
        //Buy the promo thing.
        SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_PromoStoreItem, PromoPurchaseComplete, null);
    }

    /// <summary>
    /// Runs the double-gem handling, commits user changes, and resets the layout only if the pause
    /// screen is still active.
    /// </summary>
    void PromoPurchaseComplete(StoreItem item)
    {
        Debug.Log("PromoPurchaseComplete");
        SingletonMonoBehaviour<UI>.Instance.DoDoubleGemIAP();
        SingletonMonoBehaviour<User>.Instance.TryCommitChanges();
        if (IsScreenActive)
        {
            InitialisePromoItem();
        }
    }

}
