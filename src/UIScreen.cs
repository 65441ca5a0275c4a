using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A screen on the UI stack. ShowMenu pushes the screen (or brings it back to the top) and activates
/// it, HideMenu takes it off and deactivates it. The screen below the top hears through ViewChange
/// when it is covered (false) or uncovered (true).
/// </summary>
public class UIScreen : MonoBehaviour
{
    static List<UIScreen> s_Stack = new List<UIScreen>();
    static bool s_Clearing;

    protected virtual string m_ScreenName { get { return gameObject.name; } }

    public string ScreenName { get { return m_ScreenName; } }

    public bool IsScreenActive { get { return _Stack().Contains(this); } }

    public UI UiInstance { get { return SingletonMonoBehaviour<UI>.Instance; } }

    public static UIScreen TopScreen
    {
        get
        {
            List<UIScreen> lStack = _Stack();
            return lStack.Count > 0 ? lStack[lStack.Count - 1] : null;
        }
    }

    public static bool IsScreenInStack(UIScreen lScreen)
    {
        return _Stack().Contains(lScreen);
    }

    public static void ClearStack(bool lWithAnim)
    {
        // Screens uncovered while the stack is emptied are not told, they are about to go too.
        s_Clearing = true;
        List<UIScreen> lScreens = new List<UIScreen>(_Stack());
        for (int i = lScreens.Count - 1; i >= 0; --i)
        {
            lScreens[i].HideMenu();
        }
        s_Clearing = false;
    }

    /// <summary>
    /// Screens start active so that Awake and Start run; one not shown by then hides itself here.
    /// </summary>
    public virtual void Start()
    {
        if (!IsScreenActive)
        {
            gameObject.SetActive(false);
        }
    }

    public virtual void ShowMenu()
    {
        UIScreen lPrevious = TopScreen;
        s_Stack.Remove(this);
        s_Stack.Add(this);
        gameObject.SetActive(true);
        ArmBackKey(this);
        if (lPrevious != null && lPrevious != this)
        {
            lPrevious.ViewChange(false);
        }
        StartCoroutine(_InvokeNextFrame());
    }

    /// <summary>
    /// Runs a frame after ShowMenu, if the screen is still shown.
    /// </summary>
    public virtual void ShowMenu_InvokeNextFrame()
    {
    }

    public virtual void HideMenu()
    {
        bool lWasTop = TopScreen == this;
        s_Stack.Remove(this);
        gameObject.SetActive(false);
        if (lWasTop)
        {
            ArmBackKey(TopScreen);
        }
        if (lWasTop && !s_Clearing && TopScreen != null)
        {
            TopScreen.ViewChange(true);
        }
    }

    public virtual void ViewChange(bool lStatus)
    {
    }

    protected virtual void BackButton()
    {
        HideMenu();
    }

    /// <summary>
    /// Shows or hides the panel of that name under this screen, or else anywhere under the UI.
    /// </summary>
    public UIPanel DisplayPanel(string lPanelName, bool lShow)
    {
        UIPanel lPanel = FindNamed<UIPanel>(transform, lPanelName);
        if (lPanel == null)
        {
            return UiInstance.DisplayPanel(lPanelName, lShow);
        }
        lPanel.gameObject.SetActive(lShow);
        return lPanel;
    }

    internal static T FindNamed<T>(Transform lRoot, string lName) where T : Component
    {
        T[] lFound = lRoot.GetComponentsInChildren<T>(true);
        for (int i = 0; i < lFound.Length; ++i)
        {
            if (lFound[i].gameObject.name == lName)
            {
                return lFound[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The back key (GameController.BackButtonFN) goes to the top screen's BackButton.
    /// </summary>
    internal static void ArmBackKey(UIScreen lScreen)
    {
        GameController lController = SingletonMonoBehaviour<GameController>.Instance;
        if (lController != null)
        {
            lController.BackButtonFN = lScreen != null ? new GameController.backButtonDelegate(lScreen.BackButton) : null;
        }
    }

    IEnumerator _InvokeNextFrame()
    {
        yield return null;
        ShowMenu_InvokeNextFrame();
    }

    static List<UIScreen> _Stack()
    {
        // A destroyed screen (its scene torn down) leaves the stack.
        s_Stack.RemoveAll(lScreen => lScreen == null);
        return s_Stack;
    }
}
