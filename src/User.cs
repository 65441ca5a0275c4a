/*
 * Keeps the player's owned store items and token payments in cloud settings, and watches its local
 * marker key each frame so that a wipe of local data is reported once through OnResetCloudData.
 * HandleCloudAction, called by screens, turns the base class's pending cloud action into
 * processing the downloaded data or showing the sync, update or conflict screens. The upgrade
 * handler only restamps the document's version.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient;
using FuzzNetClient.CloudDocument.Core;
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.Store.Core;
using UnityEngine;

/// <summary>
/// The game's settings singleton. Owned store items are kept as a comma-separated list of item names
/// in the "OwnedItems" cloud setting.
/// </summary>
public class User : UserBase<User>
{
    const string kOwnedItems = "OwnedItems";
    // A local-only key: PlayerPrefs being wiped under us (an account switch) removes it.
    const string kLocalDataMarker = "User.LocalData";

    public event Action OnCloudDataDownloaded;
    public event Action OnResetCloudData;

    public override int CloudDataStructureVersion { get { return 2; } }

    public override float CloudSyncPeriod { get { return 60.0f; } }

    public int BestScore
    {
        get
        {
            int lBest;
            GetSetting("BestScore", out lBest);
            return lBest;
        }
    }

    public override void Awake()
    {
        base.Awake();
        // Setting the marker here means LateUpdate finds it from the first frame, so a fresh start
        // is not mistaken for a wipe.
        SetSetting(kLocalDataMarker, true);
    }

    public override void LateUpdate()
    {
        bool lMarker;
        // The marker is written back before OnResetCloudData is raised, so one wipe raises the
        // event only once.
        if (!GetSetting(kLocalDataMarker, out lMarker))
        {
            SetSetting(kLocalDataMarker, true);
            Log("[User] Local data was reset");
            if (OnResetCloudData != null)
            {
                OnResetCloudData();
            }
        }
        base.LateUpdate();
    }

    #region Purchases

    public bool CheckPurchase(int lItemId)
    {
        StoreItem lItem = StoreManager.Instance.FindItemID(lItemId);
        // An id the store does not know counts as not owned.
        return lItem != null && CheckPurchase(lItem.Name);
    }

    public bool CheckPurchase(string lItemName)
    {
        string lOwned;
        GetSetting(kOwnedItems, out lOwned);
        // Names are matched whole: with "HatA,HatB" stored, "Hat" is not owned but "HatB" is.
        return Array.IndexOf(lOwned.Split(','), lItemName) >= 0;
    }

    /// <summary>
    /// Records the item as owned. An item priced in tokens is paid for here from its character's
    /// tokens, and is not recorded when they do not suffice.
    /// </summary>
    public void Purchase(int lItemId)
    {
        StoreItem lItem = StoreManager.Instance.FindItemID(lItemId);
        // Returning for an owned item means it is never charged twice.
        if (lItem == null || CheckPurchase(lItem.Name))
        {
            return;
        }
        if (lItem.Costs != null && lItem.Costs.Length > 0 && lItem.Costs[0] is TokenPackage)
        {
            // The token balance is the setting of the item's first character, e.g. "Tokens_"
            // followed by that character; a negative result from DecrementSettingCloud stops the
            // purchase before the item is recorded.
            string lTokensKey = "Tokens_" + lItem.GetCharacters()[0];
            if (DecrementSettingCloud(lTokensKey, ((TokenPackage)lItem.Costs[0]).Tokens) < 0)
            {
                LogWarning("[User] Not enough tokens for " + lItem.Name);
                return;
            }
        }
        string lOwned;
        GetSetting(kOwnedItems, out lOwned);
        // The first item is stored alone and later ones after a comma: "HatA", then "HatA,HatB".
        SetSettingCloud(kOwnedItems, string.IsNullOrEmpty(lOwned) ? lItem.Name : lOwned + "," + lItem.Name);
    }

    #endregion
    #region Cloud

    /// <summary>
    /// Called every frame by the screens that may interrupt the player for a pending cloud action.
    /// </summary>
    public void HandleCloudAction()
    {
        switch (CloudActionRequired)
        {
            case eCloudActionRequired.ProcessDownloadedDataPending:
                ProcessDownloadedData();
                break;
            case eCloudActionRequired.DownloadedDataReady:
                // Since this runs every frame, the screen is pushed only when it is not already in
                // the stack.
                if (!UIScreen.IsScreenInStack(CloudSyncRequiredScreen.Instance))
                {
                    CloudSyncRequiredScreen.Instance.ShowMenu();
                }
                break;
            case eCloudActionRequired.NotifyClientUpdateRequired:
                CloudClientUpdateRequiredScreen lScreen = CloudClientUpdateRequiredScreen.Instance;
                // A screen shown recently is skipped and the update notice counts as given at
                // once.
                if (lScreen.HasShownRecently())
                {
                    Cloud_OnRequireUpdateNotified();
                }
                else if (!UIScreen.IsScreenInStack(lScreen))
                {
                    // Removing before adding keeps a single handler however many times the screen
                    // is shown.
                    lScreen.OnScreenDismissed -= Cloud_OnRequireUpdateNotified;
                    lScreen.OnScreenDismissed += Cloud_OnRequireUpdateNotified;
                    lScreen.ShowMenu();
                }
                break;
        }
    }

    protected override void Cloud_OnDataDownloaded()
    {
        Log("[User] Cloud data applied");
        if (OnCloudDataDownloaded != null)
        {
            OnCloudDataDownloaded();
        }
    }

    protected override void Cloud_OnConflictOccurred(CloudDocument lLocal, CloudDocument lRemote, Action<CloudDocument> lAcceptState)
    {
        // The screen gets both documents and the accept callback before it shows, and the choice
        // is left to it.
        CloudConflictScreen.Instance.Initialise(lLocal, lRemote, lAcceptState);
        CloudConflictScreen.Instance.ShowMenu();
    }

    protected override void Cloud_OnClientUpgradeRequired()
    {
        LogWarning("[User] The cloud data needs a newer client; the player will be asked to update");
    }

    /// <summary>
    /// Versions 1 and 2 hold the same keys; only the version stamp changes.
    /// </summary>
    protected override void Cloud_OnDataRequiresUpgrade(int lSavedVersion, Dictionary<string, object> lContent, Action<Dictionary<string, object>> lStoreUpgradedDocument)
    {
        Log("[User] Upgrading cloud data from version " + lSavedVersion + " to " + CloudDataStructureVersion);
        // The content is copied so the caller's dictionary is untouched; only "AccountVersion" is
        // set, to 2.
        Dictionary<string, object> lUpgraded = new Dictionary<string, object>(lContent);
        lUpgraded["AccountVersion"] = CloudDataStructureVersion;
        lStoreUpgradedDocument(lUpgraded);
    }

    protected override void Cloud_OnSynchronisationError(FuzzNetError lError)
    {
        // A failed sync only logs; the local data stays as it is.
        LogWarning("[User] Cloud sync failed, keeping local data: " + lError.message);
    }

    #endregion
}
