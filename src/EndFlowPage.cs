/*
 * Base for end-of-run pages. Showing enables a full-screen button wired to Next, back also calls
 * Next, Next hides the page, and NeedToShow lets subclasses opt out.
 */
using UnityEngine;
using System.Collections.Generic;
using MysteryBox;

public class EndFlowPage<T> : UISingletonScreen<T> where T : class {

    [SerializeField]
    UIButton m_FullScreenButton;

    public override void ShowMenu()
    {
        base.ShowMenu();

        m_FullScreenButton.gameObject.SetActive(true);
        // Replacing the list keeps a single handler across repeated shows.
        m_FullScreenButton.onClick = new List<EventDelegate>() {new EventDelegate( Next) };
    }

    public override void HideMenu()
    {
        base.HideMenu();
        m_FullScreenButton.gameObject.SetActive(false);


    }

    public virtual void Next()
    {
        HideMenu();
    }

    protected override void BackButton()
    {
        Next();
    }

    public virtual bool NeedToShow()
    {
        return true;
    }
}
