/*
 * The settings screen's Facebook logout disconnects the game's network client from Facebook and
 * logs whether the disconnect succeeded.
 */
using UnityEngine;

public class SettingsScreen : UISingletonScreen<SettingsScreen>
{
    protected override string m_ScreenName { get { return "Settings"; } }

    public void OnFacebookLogoutPressed()
    {
        FacebookLoginManager.Instance.DisconnectFacebook(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter, delegate(bool lSuccess)
        {
            Debug.Log("[SettingsScreen] Facebook disconnected: " + lSuccess);
        });
    }
}
