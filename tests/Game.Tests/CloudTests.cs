/*
 * Checks settings storage, cloud saves and the cloud document manager. Host starts or reloads the
 * game against a server folder and a device folder, so two device folders on one server act as two
 * devices. Coins makes a cloud change and gives it time to upload, Dismiss walks through the
 * sync-required and synchronising screens, and Amounts reads the conflict screen's item amounts.
 * The later tests drive CloudDocumentManager directly, with MemoryStorage as its local store, and
 * check conflicts, reruns and session restarts through its events and the server text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FuzzNetClient;
using FuzzNetClient.CloudDocument.CloudDocumentManager;
using FuzzNetClient.CloudDocument.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// Settings, cloud save across two devices (two persistent paths, one server folder),
/// conflicts and version checks.
/// </summary>
public class CloudTests
{
    /// <summary>
    /// Keeps a document manager's stored values in a dictionary for the life of the instance, so
    /// one instance passed to two managers lets the second see what the first stored. An unknown
    /// name reads as empty, and Save has nothing to write.
    /// </summary>
    class MemoryStorage : CloudDocumentManager.StorageAdaptor
    {
        Dictionary<string, string> m_Values = new Dictionary<string, string>();

        protected override string GetString(string lName)
        {
            string lValue;
            return m_Values.TryGetValue(lName, out lValue) ? lValue : string.Empty;
        }

        protected override void SetString(string lName, string lValue)
        {
            m_Values[lName] = lValue;
        }

        protected override void Save()
        {
        }
    }

    static void Coins(int lCoins)
    {
        // The one-second wait is what these tests allow for the change to reach the server text.
        User.Instance.SetSettingCloud("Currency_Coins", lCoins);
        Host.Wait(1f);
    }

    /// <summary>
    /// The sync-required screen's dismiss applies the download behind the synchronising screen.
    /// </summary>
    static void Dismiss()
    {
        // Must be called with the sync-required screen on top. The 0.5 s and 1 s waits are the
        // times by which the synchronising screen is expected to be up and then gone, with the
        // state back at MainMenu.
        Assert.Same(CloudSyncRequiredScreen.Instance, UIScreen.TopScreen);
        CloudSyncRequiredScreen.Instance.DismissedCallback();
        Assert.Equal(GameController.State.CloudSyncing, GameController.Instance.state);
        Host.Wait(0.5f);
        Assert.Same(CloudSyncScreens.CloudSynchronisingScreen.Instance, UIScreen.TopScreen);
        Host.Wait(1f);
        Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
        Assert.False(CloudSyncScreens.CloudSynchronisingScreen.Instance.IsScreenActive);
    }

    static string Amounts(string lSide)
    {
        string lText = "";
        Transform lGrid = Scene.Find("UI/CloudConflict/" + lSide + "/Grid").transform;
        for (int i = 0; i < lGrid.childCount; i++)
        {
            // Each Amount label is followed by a space, so a grid holding 15 and 2 reads as "15 2
            // ".
            lText += lGrid.GetChild(i).FindChild("Amount").GetComponent<UILabel>().text + " ";
        }
        return lText;
    }

    static void Sync(CloudDocumentManager lManager)
    {
        // Runs one synchronisation and allows 0.3 s for it to finish.
        lManager.Synchronise();
        Host.Wait(0.3f);
    }

    [Fact]
    public void SettingsAreSavedAtTheFrameEndAndReadBackInTheNextRun()
    {
        // Host.Start returns the server folder, which is reused below to restart on the same
        // device.
        string lServer = Host.Start();
        string lFile = Path.Combine(Host.Device, "PlayerPrefs.txt");
        User.Instance.SetSetting("Test.Int", 3);
        User.Instance.SetSetting("Test.Colour", new Color(1f, 0f, 0f, 0.2f));
        // Taking 4 from 3 returns -1, and the stored 3 is read back after the restart, while
        // taking 3 returns 0; so a decrement past zero is refused and leaves the value unchanged.
        Assert.Equal(-1, User.Instance.DecrementSetting("Test.Int", 4));
        // Settings reach PlayerPrefs.txt only at the end of a frame: the file lacks the key until
        // Host.Step.
        Assert.DoesNotContain("Test.Int", File.ReadAllText(lFile));
        Host.Step();
        Assert.Contains("Test.Int", File.ReadAllText(lFile));

        Host.Start(lServer, Host.Device);
        Assert.Equal(3, Host.Setting("Test.Int"));
        string lText;
        Color lColour;
        long lLong;
        User.Instance.GetSetting("Test.Colour", out lText);
        User.Instance.GetSetting("Test.Colour", out lColour);
        // Read as text, the colour gives the RGBA byte form, with alpha 0.2 as 51; read as a
        // Color, it is expected to equal opaque red.
        Assert.Equal("RGBA(255, 0, 0, 51)", lText);
        Assert.Equal(new Color(1f, 0f, 0f), lColour);
        // A missing key returns false and sets the out value to -1.
        Assert.False(User.Instance.GetSetting("Test.Missing", out lLong));
        Assert.Equal(-1L, lLong);
        Assert.Equal(0, User.Instance.DecrementSetting("Test.Int", 3));
    }

    [Fact]
    public void CloudSettingsReachTheSecondDeviceThroughTheSyncScreens()
    {
        string lServer = Host.Load();
        string lDeviceA = Host.Device;
        // AccountVersion is written as a cloud setting, yet the second device is expected not to
        // have it after taking the cloud save.
        User.Instance.SetSettingCloud("AccountVersion", 2);
        User.Instance.SetSettingCloud("Test.Colour", new Color(1f, 0f, 0f));
        Coins(20);
        Assert.Contains("\"Currency_Coins\":20", Host.ServerText());

        // A new device's own save conflicts with the account's; it takes the cloud's.
        string lDeviceB = Host.NewFolder();
        Host.Load(lServer, lDeviceB);
        Assert.Same(CloudConflictScreen.Instance, UIScreen.TopScreen);
        // One step after UseCloud brings up the sync-required screen, and Dismiss then applies the
        // download.
        CloudConflictScreen.Instance.UseCloud_Callback();
        Host.Step();
        Dismiss();
        Assert.Equal(20, Host.Setting("Currency_Coins"));
        int lVersion;
        Color lColour;
        Assert.False(User.Instance.GetSetting("AccountVersion", out lVersion));
        Assert.True(User.Instance.GetSetting("Test.Colour", out lColour));
        Assert.Equal(new Color(1f, 0f, 0f), lColour);

        // With no edits of its own, the next start downloads the newer save.
        Host.Load(lServer, lDeviceA);
        // tutorialComplete is set only on device A. Device B reads false right after loading and
        // true after Dismiss, so the flag arrives with the applied download.
        GameController.Instance.tutorialComplete = true;
        Coins(30);
        Host.Load(lServer, lDeviceB);
        Assert.False(GameController.Instance.tutorialComplete);
        // The logged transition shows that this load takes the pending-download path, not a
        // conflict.
        Assert.Contains("[User] CloudActionRequired changing: None -> ProcessDownloadedDataPending", Host.Log);
        Dismiss();
        Assert.Equal(30, Host.Setting("Currency_Coins"));
        Assert.True(GameController.Instance.tutorialComplete);
        Assert.Contains("[User] Cloud data applied", Host.Log);
    }

    [Fact]
    public void EditsOnBothDevicesShowBothSavesAndUseLocalUploads()
    {
        string lServer = Host.Load();
        Coins(20);
        Host.Start(lServer, Host.NewFolder());
        User.Instance.SetSettingCloud("Currency_Coins", 15);
        User.Instance.SetSettingCloud("OwnedItems", "a,b");
        // The 5 s wait lets the second device's sync find edits on both sides and raise the
        // conflict screen.
        Host.Wait(5f);

        Assert.Same(CloudConflictScreen.Instance, UIScreen.TopScreen);
        // The local side shows its 15 coins and 2 for the two items in "a,b"; the cloud side shows
        // only its 20 coins.
        Assert.Equal("15 2 ", Amounts("Local"));
        Assert.Equal("20 ", Amounts("Cloud"));
        // Back must leave the conflict screen up, so a choice is required.
        Host.Back();
        Assert.Same(CloudConflictScreen.Instance, UIScreen.TopScreen);
        CloudConflictScreen.Instance.UseLocal_Callback();
        Host.Wait(1f);
        Assert.Equal(eCloudActionRequired.None, User.Instance.CloudActionRequired);
        Assert.Contains("\"Currency_Coins\":15", Host.ServerText());
    }

    [Fact]
    public void NewerServerDataAsksForAnUpdateAtMostOnceAnHour()
    {
        string lServer = Host.Load();
        string lDevice = Host.Device;
        // Raises the server's data structure version from 2 to 3 by text replacement, so loading
        // against it must ask for a client update.
        File.WriteAllText(Path.Combine(lServer, "FuzzNetServerState.json"), Host.ServerText().Replace("\"DataStructureVersion\":2", "\"DataStructureVersion\":3"));

        Host.Load(lServer, lDevice);
        Assert.Same(CloudClientUpdateRequiredScreen.Instance, UIScreen.TopScreen);
        // Update records CloudUpdate.LastShown, opens the store link and clears the required
        // action.
        CloudClientUpdateRequiredScreen.Instance.Update_Callback();
        long lShown;
        Assert.True(User.Instance.GetSetting("CloudUpdate.LastShown", out lShown));
        Assert.Contains("OpenURL: market://", Host.Log);
        Assert.Equal(eCloudActionRequired.None, User.Instance.CloudActionRequired);

        User.Instance.CloudSyncForce();
        Host.Wait(1f);
        // Reading the log only after the last OpenURL shows that the forced sync raised the update
        // action again; yet the main menu stays on top and the action is cleared, because the
        // screen was shown within the hour.
        Assert.Contains("None -> NotifyClientUpdateRequired", Host.Log.Substring(Host.Log.LastIndexOf("OpenURL")));
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
        Assert.Equal(eCloudActionRequired.None, User.Instance.CloudActionRequired);
    }

    [Fact]
    public void AnOlderSaveIsUpgradedOnce()
    {
        string lServer = Host.Load();
        string lFile = Path.Combine(Host.Device, "PlayerPrefs.txt");
        // Lowers the local save's version to 1 so the next load must upgrade it; the load after
        // that starts from the upgraded file and must not upgrade again.
        File.WriteAllText(lFile, File.ReadAllText(lFile).Replace("\"dataStructureVersion\":2", "\"dataStructureVersion\":1"));

        Host.Load(lServer, Host.Device);
        Assert.Contains("[User] Upgrading cloud data from version 1 to 2", Host.Log);
        Host.Load(lServer, Host.Device);
        Assert.DoesNotContain("Upgrading cloud data", Host.Log);
    }

    [Fact]
    public void UserBaseHoldsSyncsAndDropsWritesWhileAnActionIsPending()
    {
        string lServer = Host.Load();
        Coins(20);
        Host.Load(lServer, Host.NewFolder());
        Assert.Equal(eCloudActionRequired.ConflictResolution, User.Instance.CloudActionRequired);

        bool lSynced = true;
        // While ConflictResolution is pending, a forced sync passes false to its callback before
        // returning and logs the skip.
        User.Instance.CloudSyncForce(delegate(bool lResult) { lSynced = lResult; });
        Assert.False(lSynced);
        Assert.Contains("Skipping cloud sync until existing actions have been dealt with: ConflictResolution", Host.Log);

        CloudConflictScreen.Instance.UseLocal_Callback();
        // Choosing local moves the action to ProcessingDownloadedData, and a cloud write made in
        // that state is not uploaded within the next second.
        Assert.Equal(eCloudActionRequired.ProcessingDownloadedData, User.Instance.CloudActionRequired);
        User.Instance.SetSettingCloud("Currency_Gems", 7);
        Host.Wait(1f);
        Assert.DoesNotContain("Currency_Gems", Host.ServerText());
    }

    [Fact]
    public void ANetworkErrorAfterAConflictIsAcceptedLetsLaterSyncsRun()
    {
        string lServer = Host.Load();
        Coins(20);
        Host.Load(lServer, Host.NewFolder());
        // The variable is set before UseLocal so the upload that follows fails.
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        CloudConflictScreen.Instance.UseLocal_Callback();
        Host.Wait(1f);
        // Even after that failure the action returns to None, which lets the next forced sync run
        // and find the conflict again.
        Assert.Equal(eCloudActionRequired.None, User.Instance.CloudActionRequired);

        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", null);
        User.Instance.CloudSyncForce();
        Host.Wait(1f);
        Assert.Equal(eCloudActionRequired.ConflictResolution, User.Instance.CloudActionRequired);
    }

    [Fact]
    public void AValueSetBeforeTheFirstSyncOverAStoredDocumentIsUploaded()
    {
        Host.Start();
        AuthenticatedFuzzNetter lNet = FuzzNetterManager.Instance.GetFuzzNetter();
        MemoryStorage lStorage = new MemoryStorage();
        // The first manager syncs and leaves its document in the shared storage. The second starts
        // from that stored document, and a value set before its first sync must still be uploaded.
        Sync(new CloudDocumentManager("Doc", 1, lNet, lStorage));
        CloudDocumentManager lNext = new CloudDocumentManager("Doc", 1, lNet, lStorage);
        lNext.Set("a", 1);
        Sync(lNext);
        Assert.Contains("\"a\":1", Host.ServerText());
    }

    [Fact]
    public void DocumentManagerDecides()
    {
        Host.Start();
        AuthenticatedFuzzNetter lNet = FuzzNetterManager.Instance.GetFuzzNetter();
        // Two managers on the same document name and session, each with its own storage, act as
        // two devices.
        CloudDocumentManager lOne = new CloudDocumentManager("Doc", 1, lNet, new MemoryStorage());
        CloudDocumentManager lTwo = new CloudDocumentManager("Doc", 1, lNet, new MemoryStorage());
        List<string> lEvents = new List<string>();
        CloudDocument lRemote = null;
        Action<CloudDocument> lAccept = null;
        // The handler stores the incoming document and the chooser so the test can decide later;
        // lTwo's completion event comes only after the chooser is called.
        lTwo.OnConflictOccurred += delegate(CloudDocument lLocal, CloudDocument lIncoming, Action<CloudDocument> lChoose)
        {
            lEvents.Add("conflict");
            lRemote = lIncoming;
            lAccept = lChoose;
        };
        lOne.OnSynchronisationComplete += delegate(bool lChanges) { lEvents.Add("one " + lChanges); };
        lTwo.OnSynchronisationComplete += delegate(bool lChanges) { lEvents.Add("two " + lChanges); };
        int lValue;

        // No server document: upload. A new local document counts as edited, so the second one conflicts;
        // passing back the incoming instance takes it.
        lOne.Set("a", 1);
        Sync(lOne);
        Sync(lTwo);
        // Passing back the exact instance that came in takes the server copy.
        lAccept(lRemote);
        Assert.True(lTwo.TryGet("a", out lValue) && lValue == 1);
        // Server newer, no local edits: taken without asking.
        lOne.Set("a", 2);
        Sync(lOne);
        Sync(lTwo);
        Assert.True(lTwo.TryGet("a", out lValue) && lValue == 2);
        // Both changed: a copy of the incoming document, even an equal one, keeps the local one and uploads it.
        lTwo.Set("a", 3);
        lOne.Set("a", 4);
        Sync(lOne);
        Sync(lTwo);
        lAccept(new CloudDocument() { Name = lRemote.Name, Timestamp = lRemote.Timestamp, Content = lRemote.Content });
        Host.Wait(0.3f);
        // The new instance with equal fields is not the incoming one, so lTwo's local 3 is kept
        // and uploaded over lOne's 4.
        Assert.Contains("\"a\":3", Host.ServerText());
        // Traced order: lOne's first upload gives "one False"; lTwo conflicts and reports True
        // once the incoming copy is accepted; lOne uploads 2, and lTwo takes it without asking,
        // True; then lOne uploads 4, lTwo conflicts and reports False after keeping its own.
        Assert.Equal(new string[] { "one False", "conflict", "two True", "one False", "two True", "one False", "conflict", "two False" }, lEvents);

        // Calls during a running sync queue a single rerun that runs all their callbacks.
        int lCallbacks = 0;
        for (int i = 0; i < 3; i++)
        {
            lOne.Synchronise(false, delegate(bool lDone) { lCallbacks++; });
        }
        Host.Wait(0.3f);
        // All three callbacks run, but only two completion events are added, taking the count from
        // 8 to 10: the running sync and the single rerun.
        Assert.Equal(3, lCallbacks);
        Assert.Equal(10, lEvents.Count);

        // A session change during a sync restarts it, on the new account.
        lTwo.Set("a", 5);
        lTwo.Synchronise();
        // A social-network logout during the sync changes the session; the sync must restart and
        // still upload the 5.
        AnonymousIdentifierManager.OnSocialNetworkLogout(delegate { });
        Host.Wait(0.3f);
        Assert.Contains("Session has changed during a synchronisation operation. Restarting operation.", Host.Log);
        Assert.Contains("\"a\":5", Host.ServerText());
    }
}
