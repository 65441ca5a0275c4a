/*
 * Switches the game to another Facebook account's cloud data. Start clears the current cloud state
 * and every PlayerPrefs key, waits for the Facebook login to complete, then builds a fresh cloud
 * document manager and synchronises it. Upgrades and errors are forwarded to the caller's
 * delegates. Every ending path installs the new manager into User through FinaliseCloudManager
 * before the completion callback runs, and that callback receives null on success.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient;
using FuzzNetClient.CloudDocument.Core;
using FuzzNetClient.CloudDocument.CloudDocumentManager;
using FuzzNetClient.Facebook.SignIn;
using FuzzNetClient.HugoTrollRace2;
using UnityEngine;

public class SwitchFacebookAccountOperation {
    /// <summary>
    /// Invoked by Start to let the pending Facebook login proceed; this operation learns the result
    /// only through the login manager's complete event.
    /// </summary>
    private Action m_ContinueWithFacebookLoginAction = null;
    private CloudDocumentManager m_CloudDocumentMgr = null;
    private CloudDocumentManager.SynchronisationDataRequiresUpgradeDelegate m_DataRequiresUpgradeDelegate = null;
    private CloudDocumentManager.SynchronisationErrorDelegate m_ServerErrorDelegate = null;
    private int m_FailureCount = 0;

    private Action<FuzzNetError> m_OnComplete;
    public SwitchFacebookAccountOperation(
        Action lFacebookLoginAction,
        CloudDocumentManager.SynchronisationDataRequiresUpgradeDelegate lDataRequiresUpgradeDelegate,
        CloudDocumentManager.SynchronisationErrorDelegate lServerErrorDelegate,
        Action<FuzzNetError> lOnComplete) {
        m_ContinueWithFacebookLoginAction = lFacebookLoginAction;
        m_DataRequiresUpgradeDelegate = lDataRequiresUpgradeDelegate;
        m_ServerErrorDelegate = lServerErrorDelegate;
        m_OnComplete = lOnComplete;
    }

    public void Start() {
        Debug.Log("[User] Clearing player prefs and finishing facebook login.");
        SingletonMonoBehaviour<User>.Instance.DeinitialiseCloud();
        // Wiping and saving PlayerPrefs before the login continues means the synchronisation below
        // starts without the old account's local settings.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        FacebookLoginManager.Instance.FacebookLoginComplete += OnFacebookLoginComplete;
        m_ContinueWithFacebookLoginAction.Invoke();
    }

    private void OnFacebookLoginComplete(ConnectFacebook request) {
        // Unsubscribes first so that only one login completion is handled.
        FacebookLoginManager.Instance.FacebookLoginComplete -= OnFacebookLoginComplete;
        // The manager is created on both branches because FinaliseCloudManager dereferences it
        // even on the error path.
        m_CloudDocumentMgr = SingletonMonoBehaviour<User>.Instance.CreateCloudDocumentManager();
        if(request.fuzznetError == null) {
            Debug.Log("[User] Facebook login complete");
            m_CloudDocumentMgr.OnConflictOccurred += OnConflict;
            m_CloudDocumentMgr.OnDataRequiresUpgrade += OnDataRequiresUpgrade;
            m_CloudDocumentMgr.OnSynchronisationComplete += OnSyncComplete;
            m_CloudDocumentMgr.OnSynchronisationError += OnSyncError;
            m_CloudDocumentMgr.Synchronise();
            m_FailureCount = 0;
        } else {
            Debug.Log("[User] Facebook login error:" + request.fuzznetError.message);
            FinaliseCloudManager();
            m_OnComplete(request.fuzznetError);
        }
    }

    private void OnSyncComplete(bool hasChanges) {
        Debug.Log("[User] Account switch completed successfully");
        FinaliseCloudManager();
        m_OnComplete(null);
    }

    private void OnDataRequiresUpgrade(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument) {
        m_DataRequiresUpgradeDelegate(savedVersion, content, storeUpgradedDocument);
    }

    /// <summary>
    /// Any conflict is resolved in favour of the server copy, since the local data was cleared in
    /// Start.
    /// </summary>
    private void OnConflict(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState) {
        Debug.LogError("WARNING: ResetDataOperation did not expect a conflict since starting with a blank CloudDocument. Automatically accepting remote.");
        acceptState(remote);
    }

    private void OnSyncError(FuzzNetError error) {
        Debug.Log("[User] Account switch Failed with sync error:" + error.message);
        FinaliseCloudManager();
        // The error goes to the server error delegate and then to the completion callback, after
        // the manager has already been installed.
        m_ServerErrorDelegate(error);
        m_OnComplete(error);
    }

    /// <summary>
    /// Detaches this operation's handlers before handing the manager to User, so later sync events
    /// no longer reach it; the field is then cleared and the downloaded data applied, on success
    /// and failure alike.
    /// </summary>
    private void FinaliseCloudManager() {
        m_CloudDocumentMgr.OnConflictOccurred -= OnConflict;
        m_CloudDocumentMgr.OnDataRequiresUpgrade -= OnDataRequiresUpgrade;
        m_CloudDocumentMgr.OnSynchronisationComplete -= OnSyncComplete;
        m_CloudDocumentMgr.OnSynchronisationError -= OnSyncError;
        SingletonMonoBehaviour<User>.Instance.InitialiseCloud(m_CloudDocumentMgr);
        m_CloudDocumentMgr = null;
        SingletonMonoBehaviour<User>.Instance.ApplyDownloadedData();
    }
}
