/*
 * Shows a Facebook login upsell screen and fills a grid with the configured Facebook rewards each
 * time it opens. Login starts a Facebook login operation. If the login succeeds while the screen
 * is still active, the callback only sets a pending-close flag. Update acts on that flag, and only
 * on a frame where this screen is the top screen. ShowMenu resets the flag and hides the screen
 * straight away if the player is already logged in. As a message-queue entry, the screen is ready
 * to display only when no Facebook account is associated.
 */
using RalraNex;
using Funfair;
using UnityEngine;

public abstract class FacebookUpsellBase<T> : UISingletonScreen<T>, MessageScreens.IMessage
	where T : class
{
    [SerializeField]
    private bool m_HideOnLogin = false;
    [SerializeField]
    private GameObject m_Grid;

    /// <summary>
    /// Set by the login callback and consumed in Update; ShowMenu resets it so an earlier success
    /// cannot close a new showing.
    /// </summary>
    private bool m_PendingClose = false;

    public override void ShowMenu()
    {
        m_PendingClose = false;
        UISingletonScreen<FacebookReward>.Instance.PopulateGrid(m_Grid, HTR2GlobalConfig.Instance.FacebookRewards(), null, string.Empty);
        base.ShowMenu();

        if (GameController.Instance.hasFBLoggedInEver)
        {
            Debug.LogError("[FacebookUpsell] Showing upsell popup but the player has already logged in before!");
        }

		if (FacebookLoginManager.Instance.IsLoggedIn())
        {
            Debug.LogError("[FacebookUpsell] Immediately hiding facebook upsell as we're already logged in.");
            HideMenu();
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();
        // The grid is refilled on every ShowMenu, so clearing it here keeps reward items from
        // piling up across showings.
        Generic.DestroyChildren(m_Grid);
    }

    public void Update()
    {
        // Nothing runs while another screen is on top, so a pending close waits until this screen
        // is top again.
        if (UIScreen.TopScreen != this)
        {
            return;
        }

        User.Instance.HandleCloudAction();

        if (UIScreen.TopScreen == this && m_PendingClose)
        {
            HideMenu();
        }        
    }

    public virtual void Login()
    {
        // When this hides the screen before login starts, the callback's IsScreenActive check
        // fails and m_PendingClose stays false.
        if (m_HideOnLogin)
        {
            HideMenu();
        }

        // Login to Fb and then will have completed the fb friends create that we will need
        GameController.Instance.BeginFacebookLogin(new FacebookLoginOperation(
            (bool lSuccess) =>
            {
                if (lSuccess && this.IsScreenActive)
                {
                    m_PendingClose = true;
                }
            },
            () => { }));
    }

    #region IMessage implementation

    public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
    }

    public void OnTestMessage(out object pMessageData)
    {
        if(FacebookLoginManager.Instance.HasFacebookAccount())
        {
            Debug.LogWarning("FacebookUpsell won't show as they already have a facebook account associated");
        }

        pMessageData = null;
    }

    public bool ReadyToDisplayMessage()
    {
		return !FacebookLoginManager.Instance.HasFacebookAccount();
    }

    public void OnMessageManagerWillShow() { }

    bool MessageScreens.IMessage.IsScreenActive
    {
        get
        {
            return this.IsScreenActive;
        }
    }
    #endregion
}
