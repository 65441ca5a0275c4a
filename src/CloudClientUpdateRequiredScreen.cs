using System;
using FuzzNetClient;
using UnityEngine;

public class CloudClientUpdateRequiredScreen : UISingletonScreen<CloudClientUpdateRequiredScreen>
{
    #region Variables

    protected override string m_ScreenName { get { return "CloudClientUpdateRequired"; } }

    [SerializeField]
    protected float m_MinutesFrequencyToShow;

    public event Action OnScreenDismissed;
	
	private long m_LastTimeShown;

	#endregion

    /// <summary>
    /// Updates the client.
    /// </summary>
    public void Update_Callback()
    {
        UISingletonScreen<RateMeScreen>.Instance.OpenAppStoreURL();
        HideMenu();
    }

    /// <summary>
    /// Determines whether we've shown this publicly available screen.
    /// </summary>
    public bool HasShownRecently()
    {
        // True when the last shown time is within m_MinutesFrequencyToShow minutes of now, in
        // either direction. With 30 set, a showing 10 minutes ago gives true.
        User.Instance.GetSetting("CloudUpdate.LastShown", out m_LastTimeShown);
        return Mathf.Abs((float)(FuzzNetTime.UtcNow - FuzzNetTime.EpochToDateTime(m_LastTimeShown, false)).TotalMinutes) < m_MinutesFrequencyToShow;
    }

    /// <summary>
    /// Hides the menu.
    /// </summary>
    public override void HideMenu()
    {
        // The stored time is when the screen was dismissed, not when it was shown.
        base.HideMenu();

        // Store the current time as the last moment this screen appeared in the user's settings
        User.Instance.SetSetting("CloudUpdate.LastShown", FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false));

        if (OnScreenDismissed != null)
        {
            OnScreenDismissed();
        }
    }
}
