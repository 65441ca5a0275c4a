/*
 * Blocking notice that a cloud sync is needed; the back button is ignored, and dismissing it
 * starts a sync that applies downloaded data.
 */
using FuzzNetClient;
using UnityEngine;

public class CloudSyncRequiredScreen : UISingletonScreen<CloudSyncRequiredScreen>
{
    protected override string m_ScreenName { get { return "CloudSyncRequired"; } }

    protected override void BackButton()
    {
        MoonBug.Log("Ignore back button in " + ScreenName, false);
    }

    public void DismissedCallback()
    {
        GameController.Instance.StartCloudSync(new CloudSyncScreens.SyncApplyDownloadedDataState());
    }
}
