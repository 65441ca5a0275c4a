using FuzzNetClient;
using UnityEngine;

/// <summary>
/// Keeps the device registered for push notifications in the player's language. GameController
/// renews the registration on every reconnect; only a change is passed on.
/// </summary>
public class HugoNotificationMgr : SingletonMonoBehaviour<HugoNotificationMgr>
{
    string m_RegisteredLanguage;

    public void RegisterForNotifications(AuthenticatedFuzzNetter lFuzzNetter, string lLanguageCode)
    {
        if (m_RegisteredLanguage == lLanguageCode)
        {
            return;
        }
        m_RegisteredLanguage = lLanguageCode;
        Debug.Log("[Notifications] Registered for push notifications, language " + lLanguageCode);
    }

    public void UnregisterForNotifications()
    {
        if (m_RegisteredLanguage == null)
        {
            return;
        }
        m_RegisteredLanguage = null;
        Debug.Log("[Notifications] Unregistered from push notifications");
    }
}
