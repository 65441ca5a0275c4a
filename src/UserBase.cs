/*
 * Stores user settings in ObscuredPrefs and mirrors chosen keys into a cloud document manager, for
 * a singleton subclass that supplies the version, sync period and callbacks. Setters only flag a
 * pending save, and LateUpdate flushes it and starts a cloud sync when a cloud value changed or
 * the period ran out. Downloads move through CloudActionRequired: a paused sync waits for
 * ProcessDownloadedData, completion with changes waits for ApplyDownloadedData, and that copies
 * the cloud keys into prefs and returns to None. While the state is not None, new syncs are
 * skipped.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using FuzzNetClient.CloudDocument.CloudDocumentManager;
using FuzzNetClient.CloudDocument.Core;
using UnityEngine;

public abstract class UserBase<T> : SingletonMonoBehaviour<T> where T : UserBase<T>
{
    /// <summary>
    /// Set by every local write and delete, and cleared when TryCommitChanges saves, so many writes
    /// in one frame cost one ObscuredPrefs.Save.
    /// </summary>
    bool m_LocalSavePending = false;
    /// <summary>
    /// Set only when SetCloudDocumentValue actually changes the cloud document. It makes the next
    /// TryCloudSync sync regardless of the period, and CloudSync clears it only after Synchronise
    /// has been started.
    /// </summary>
    bool m_CloudSavePending = false;

    SwitchFacebookAccountOperation m_CurrentResetOperation;

    [SerializeField]
    eCloudActionRequired m_CloudActionRequired = eCloudActionRequired.None;


    /// <summary>
    /// Time.realtimeSinceStartup of the last sync attempt, including skipped ones. A value of 0 is
    /// treated as unset by TryCloudSync.
    /// </summary>
    float lastSyncTime;

    CloudDocumentManager m_CloudDocumentManager;

    public abstract int CloudDataStructureVersion { get; }
    public abstract float CloudSyncPeriod { get; }


    protected abstract void Cloud_OnDataDownloaded();
    protected abstract void Cloud_OnConflictOccurred(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState);
    protected abstract void Cloud_OnClientUpgradeRequired();

    protected abstract void Cloud_OnDataRequiresUpgrade(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument);
    protected abstract void Cloud_OnSynchronisationError(FuzzNetClient.FuzzNetError error);

    protected UserBase() {}


    /// <summary>
    /// The base singleton setup runs first. A fresh manager is then built and synced at once,
    /// ignoring the period, with no completion callback.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        InitialiseCloud(CreateCloudDocumentManager());
        CloudSyncForce();
    }


    public virtual void Start() { }

    /// <summary>
    /// Runs after every Update of the frame, so settings written during the frame reach disk in one
    /// save.
    /// </summary>
    public virtual void LateUpdate()
    {
        TryCommitChanges();
    }

    #region Saving / deletion
    /// <summary>
    /// The local flag is cleared before saving. The cloud check runs every call, whether or not
    /// anything was saved.
    /// </summary>
    public virtual void TryCommitChanges()
    {
        if (m_LocalSavePending)
        {
            m_LocalSavePending = false;
            ObscuredPrefs.Save();
        }
        TryCloudSync();
    }


    public void DeleteKey(string lKey)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.DeleteKey(lKey);
    }

    /// <summary>
    /// The cloud document is not changed here.
    /// </summary>
    public void DeleteKeyAll()
    {
        m_LocalSavePending = true;
        ObscuredPrefs.DeleteAll();
        Debug.LogError("TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
    }

    public void DeleteKeyCloud(string lKey)
    {
        // Only the local entry is removed; the cloud document keeps its value, and SaveFromCloud
        // writes it back on the next applied download.
        DeleteKey(lKey);
        Debug.LogError("TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
    }
        

    #endregion
    #region Getters

    /// <summary>
    /// Every GetSetting overload returns false on a missing key and writes a fallback value. The
    /// fallbacks differ by type: 0, empty string, 0f, white, false and -1 for long.
    /// </summary>
    public bool GetSetting(string lKey, out int lValue)
    {
        if (ObscuredPrefs.HasKey(lKey))
        {
            lValue = ObscuredPrefs.GetInt(lKey);
            return true;
        }
        lValue = 0;
        return false;
    }

    public bool GetSetting(string lKey, out string lValue)
    {
        if (ObscuredPrefs.HasKey(lKey))
        {
            lValue = ObscuredPrefs.GetString(lKey);
            return true;
        }
        lValue = string.Empty;
        return false;
    }

    public bool GetSetting(string lKey, out float lValue)
    {
        if (ObscuredPrefs.HasKey(lKey))
        {
            lValue = ObscuredPrefs.GetFloat(lKey);
            return true;
        }
        lValue = 0.0f;
        return false;
    }

    public bool GetSetting(string lKey, out UnityEngine.Color lValue)
    {
        if (ObscuredPrefs.HasKey(lKey))
        {
            // Colors are stored as text, so this parses the ColorToString form and keeps the
            // stored red, green and blue.
            lValue = StringToColor(ObscuredPrefs.GetString(lKey));
            return true;
        }
        lValue = UnityEngine.Color.white; // Return a consistent 'white' on failed lookup
        return false;
    }

    public bool GetSetting(string lKey, out bool lValue)
    {
        if (ObscuredPrefs.HasKey(lKey))
        {
            lValue = ObscuredPrefs.GetBool(lKey);
            return true;
        }
        lValue = false;
        return false;
    }
        
        
    public bool GetSetting(string lKey, out long lValue)
    {
        if (ObscuredPrefs.HasKey(lKey))
        {
            lValue = ObscuredPrefs.GetLong(lKey);
            return true;
        }
        // Unlike the int overload, a missing long reads as -1.
        lValue = -1;
        return false;
    }
    #endregion
    #region Setters

    public void SetSetting(string lKey, string lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetString(lKey, lValue);
    }

    public void SetSetting(string lKey, int lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetInt(lKey, lValue);
    }

    public void SetSetting(string lKey, float lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetFloat(lKey, lValue);
    }

    public void SetSetting(string lKey, UnityEngine.Color lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetString(lKey, ColorToString(lValue));
    }

    public void SetSetting(string lKey, bool lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetBool(lKey, lValue);
    }

    public void SetSetting(string lKey, long lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetLong(lKey, lValue);
    }

    /// <summary>
    /// The boxed type must match exactly, so a boxed double or short falls to the error branch, yet
    /// the save is still flagged. Colors reach here as their string form, since
    /// SetSettingCloud(Color) stores text in both stores.
    /// </summary>
    public void SetSetting(string lKey, object lValue)
    {
        m_LocalSavePending = true;
        // Step through known type and set. If not make this method generic and use ObscuredPrefs.Set<T>(lKey, lValue)
        if (lValue is int)
        {
            ObscuredPrefs.SetInt(lKey, (int) lValue);
        }
        else if (lValue is bool)
        {
            ObscuredPrefs.SetBool(lKey, (bool) lValue);
        }
        else if (lValue is string)
        {
            ObscuredPrefs.SetString(lKey, (string) lValue);
        }
        else if (lValue is float)
        {
            ObscuredPrefs.SetFloat(lKey, (float)lValue);
        }
        else if (lValue is long)
        {
            ObscuredPrefs.SetLong(lKey, (long)lValue);
        }
        else
        {
            LogError("[UserBase] Unsupported type for SetSetting(object overload): " + lValue.GetType());
        }
    }

    /// <summary>
    /// The prefs value is written at once, while the cloud copy changes only if it differs from
    /// what the document already holds.
    /// </summary>
    public virtual void SetSettingCloud(string lKey, string lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetString(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public virtual void SetSettingCloud(string lKey, int lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetInt(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public virtual void SetSettingCloud(string lKey, float lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetFloat(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public virtual void SetSettingCloud(string lKey, UnityEngine.Color lValue)
    {
        // Converting first keeps the prefs and the cloud document holding the same "RGBA(r, g, b,
        // a)" text.
        SetSettingCloud(lKey, ColorToString(lValue));
    }

    public virtual void SetSettingCloud(string lKey, bool lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetBool(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public virtual void SetSettingCloud(string lKey, long lValue)
    {
        m_LocalSavePending = true;
        ObscuredPrefs.SetLong(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public virtual void SetSettingCloud(string lKey, object lValue)
    {
        // The cloud document is written even when SetSetting rejected the type.
        SetSetting(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    /// <summary>
    /// Does nothing without a manager. Writes are refused while downloaded data is pending or being
    /// applied, because ApplyDownloadedData would overwrite them. An existing equal value is left
    /// alone: a stored boxed int 5 equals a new int 5, so nothing is flagged, but a stored long 5
    /// does not equal int 5, so that value is rewritten.
    /// </summary>
    protected void SetCloudDocumentValue(string lKey, object lValue)
    {
        if (m_CloudDocumentManager != null)
        {
            if (CloudActionRequired==eCloudActionRequired.ProcessingDownloadedData
                || CloudActionRequired==eCloudActionRequired.DownloadedDataReady)
            {
                Debug.LogError("Did not expect to do any cloud writes during state: " + CloudActionRequired 
                               + " as the changes will be overwritten when processing finishes! Ignoring Key:"+lKey+" Value:"+lValue);
                return;
            }
            object localCloudValue;
            if (!m_CloudDocumentManager.TryGet<object>(lKey, out localCloudValue) 
                || !localCloudValue.Equals(lValue))
            {
                m_CloudSavePending = true;
                m_CloudDocumentManager.Set(lKey, lValue);
            }
        }
    }

    #endregion
    #region Increment/Decrement

    /// <summary>
    /// A missing key reads as 0, so incrementing it by 3 stores and returns 3.
    /// </summary>
    public int IncrementSetting(string lKey, int lValue)
    {
        int value = 0;
        GetSetting(lKey, out value);
        value += lValue;
        SetSetting(lKey, value);
        return value;
    }

    /// <summary>
    /// The stored value never goes below zero through this method. With 2 stored, decrementing by 5
    /// gives -3, so nothing is written and -1 is returned. Successful results are always ≥ 0, which
    /// keeps -1 unambiguous.
    /// </summary>
    public int DecrementSetting(string lKey, int lValue)
    {
        int value = 0;
        GetSetting(lKey, out value);
        value -= lValue;
        if (value >= 0)
        {
            SetSetting(lKey, value);
            return value;
        }
        return -1;
    }

    /// <summary>
    /// The starting value comes from local prefs, not from the cloud document, and the result is
    /// then written to both.
    /// </summary>
    public virtual int IncrementSettingCloud(string lKey, int lValue)
    {
        int value = 0;
        GetSetting(lKey, out value);
        value += lValue;
        SetSettingCloud(lKey, value);
        return value;
    }

    /// <summary>
    /// Same floor rule as DecrementSetting. A refused decrement writes to neither store.
    /// </summary>
    public virtual int DecrementSettingCloud(string lKey, int lValue)
    {
        int value = 0;
        GetSetting(lKey, out value);
        value -= lValue;
        if (value >= 0)
        {
            SetSettingCloud(lKey, value);
            return value;
        }
        return -1;
    }
    #endregion

    #region Helpers

    public string ColorToString(UnityEngine.Color lColor)
    {
        // The cast to Color32 turns each channel into a byte from 0 to 255, and Color32.ToString
        // gives text such as "RGBA(255, 128, 0, 255)".
        return ((UnityEngine.Color32)lColor).ToString();
    }

    public UnityEngine.Color StringToColor(string lString)
    {
        // Example: "RGBA(255, 128, 0, 64)" becomes "255,128,0,64" and splits into four parts. Only
        // the first three are read, so the stored alpha of 64 is dropped.
        string[] values = lString.Replace("RGBA(", "").Replace(")", "").Replace(" ", "").Split(',');
        // The white start value is only a seed; r, g and b are overwritten and alpha is set below.
        UnityEngine.Color32 lColor = UnityEngine.Color.white;
        lColor.r = (byte)int.Parse(values[0]);
        lColor.g = (byte)int.Parse(values[1]);
        lColor.b = (byte)int.Parse(values[2]);
        lColor.a = 255;// intentionally forcing alpha to be 100% as we don't support reading of transparent values
        return lColor;
    }
    #endregion
    #region Cloud syncing

    /// <summary>
    /// The private setter logs and assigns only on a real change, so setting the same state again
    /// is silent.
    /// </summary>
    public eCloudActionRequired CloudActionRequired
    {
        get { return m_CloudActionRequired; }
        private set
        {
            if (m_CloudActionRequired != value)
            {
                Log(string.Format("[User] CloudActionRequired changing: {0} -> {1}", m_CloudActionRequired, value));
                m_CloudActionRequired = value;
            }
        }
    }

    public CloudDocumentManager CreateCloudDocumentManager()
    {
        // The storage adapter keeps the manager's local copy in the same ObscuredPrefs store as
        // the settings.
        return new CloudDocumentManager("UserBase",
            CloudDataStructureVersion,
            FuzzNetClient.FuzzNetterManager.Instance.GetFuzzNetter(),
            new ObscuredStorageAdapter());
    }

    public void InitialiseCloud(CloudDocumentManager lCloudDocumentManager)
    {
        
        // Tearing down first removes an earlier manager's handlers and clears any paused resume
        // action before the new one is attached.
        DeinitialiseCloud();

        m_CloudDocumentManager = lCloudDocumentManager;

        // Hookup observers
        m_CloudDocumentManager.OnConflictOccurred += Cloud_OnConflictOccurredInternal;
        m_CloudDocumentManager.OnDataRequiresUpgrade += Cloud_OnDataRequiresUpgradeInternal;
        m_CloudDocumentManager.OnSynchronisationComplete += Cloud_OnSynchronisationCompleteInternal;
        m_CloudDocumentManager.OnSynchronisationError += Cloud_OnSynchronisationErrorInternal;
        m_CloudDocumentManager.OnSynchronisationPaused += Cloud_OnSynchronisationPaused;

        // Reset trigger mechanism
        lastSyncTime = 0;
        CloudActionRequired = eCloudActionRequired.None;
    }


    /// <summary>
    /// Removes the same five handlers InitialiseCloud adds. It drops the resume action, so a later
    /// ProcessDownloadedData does nothing.
    /// </summary>
    public void DeinitialiseCloud()
    {
        Log("[User] De-initialising cloud");
        if (m_CloudDocumentManager != null)
        {
            m_CloudDocumentManager.OnConflictOccurred -= Cloud_OnConflictOccurredInternal;
            m_CloudDocumentManager.OnDataRequiresUpgrade -= Cloud_OnDataRequiresUpgradeInternal;
            m_CloudDocumentManager.OnSynchronisationComplete -= Cloud_OnSynchronisationCompleteInternal;
            m_CloudDocumentManager.OnSynchronisationError -= Cloud_OnSynchronisationErrorInternal;
            m_CloudDocumentManager.OnSynchronisationPaused -= Cloud_OnSynchronisationPaused;

            m_CloudDocumentManager = null;
        }
        CloudActionRequired = eCloudActionRequired.None;
        m_ResumeSynchronisationFunc = null;
    }

    /// <summary>
    /// Copies every cloud key except AccountVersion into prefs through the object overload of
    /// SetSetting, so only local storage changes and a local save is flagged. Returns true only
    /// when at least one key was listed.
    /// </summary>
    bool SaveFromCloud()
    {
        if (m_CloudDocumentManager != null)
        {
            string[] keys = m_CloudDocumentManager.ListAllCloudKeys();
            
            if (keys != null && keys.Length > 0)
            {
                Log("[User] Cloud data downloaded and saved locally");

                for (int i = 0; i < keys.Length; i++)
                {
                    if (keys[i] == "AccountVersion")
                    {
                        continue;
                    }

                    object storedValueLocal;
                    if (m_CloudDocumentManager.TryGet(keys[i], out storedValueLocal))
                    {
                        SetSetting(keys[i], storedValueLocal);
                    }
                    else
                    {
                        LogError("This should never happen. Missing Key:" + keys[i]);
                    }
                }
                return true;
            }
        }
        return false;
    }

    public virtual void TryCloudSync()
    {
        // Example with a 60-second period: the time becomes -55, so at 5.1 seconds the gap of 60.1
        // exceeds 60 and the first periodic sync is due about five seconds after startup.
        if (lastSyncTime == 0)
        {
            lastSyncTime = -CloudSyncPeriod + 5;
        }

        if (m_CloudDocumentManager != null)
        {
            // A pending cloud change bypasses the period. If CloudSync skips because of the state,
            // the flag stays set and each LateUpdate tries again.
            if (m_CloudSavePending || Time.realtimeSinceStartup - lastSyncTime > CloudSyncPeriod)
            {
                CloudSync(null);
            }
        }
    }

    /// <summary>
    /// Forces a cloud sync and if there is a conflict it will become the authority
    /// </summary>
    /// <param name="lSyncFinishedCallback"> lSyncFinishedCallback Action will give a bool if cloud was updated with local changes </param>
    public void CloudSyncForce(Action<bool> lSyncFinishedCallback = null)
    {
        CloudSync(lSyncFinishedCallback);
    }

    /// <summary>
    /// The sync time is updated even when the sync is skipped, so the period restarts from every
    /// attempt. The callback gets false when no manager exists or the state blocks the sync;
    /// otherwise it is handed to Synchronise.
    /// </summary>
    void CloudSync(Action<bool> lSyncFinishedCallback)
    {
        if (m_CloudDocumentManager != null)
        {
            lastSyncTime = Time.realtimeSinceStartup;

            if (CloudActionRequired != eCloudActionRequired.None)
            {
                LogWarning("[User] Skipping cloud sync until existing actions have been dealt with: " + CloudActionRequired);
                if (lSyncFinishedCallback != null)
                {
                    lSyncFinishedCallback(false);
                }
                return;
            }
            Log("[User] Cloud syncing...");
            m_CloudDocumentManager.Synchronise(true, lSyncFinishedCallback);
            // Cleared after starting, so cloud writes made during the sync set it again and cause
            // a follow-up sync.
            m_CloudSavePending = false;
        }
        else
        {
            Log("[User] Cloud syncing skipped as cloud document is null");
            if (lSyncFinishedCallback != null)
            {
                lSyncFinishedCallback(false);
            }
        }
    }

    Action m_ResumeSynchronisationFunc;
    /// <summary>
    /// The manager hands over a resume action and waits. Until ProcessDownloadedData calls it, the
    /// pending state blocks further syncs.
    /// </summary>
    private void Cloud_OnSynchronisationPaused(Action lResumeSynchronisation)
    {
        Log("[User] Sync Paused");
            
        // Mark state.
        CloudActionRequired = eCloudActionRequired.ProcessDownloadedDataPending;

        m_ResumeSynchronisationFunc = lResumeSynchronisation;
    }


    /// <summary>
    /// To be called when all the save data is ready to be loaded
    /// </summary>
    public void ProcessDownloadedData()
    {
        // Does nothing when no sync is paused. The state is set before resuming, so a completion
        // raised during the resume already sees ProcessingDownloadedData.
        Log("[User] ProcessDownloadedData on frame: " + Time.frameCount);

        if (m_ResumeSynchronisationFunc != null)
        {
            CloudActionRequired = eCloudActionRequired.ProcessingDownloadedData;
                
            //Resume Cloud syncing the game
            m_ResumeSynchronisationFunc();
            m_ResumeSynchronisationFunc = null;
        }
    }

    /// <summary>
    /// With changes, the state waits in DownloadedDataReady for ApplyDownloadedData. Without
    /// changes, it returns to None only from ProcessingDownloadedData; other states stay as they
    /// are.
    /// </summary>
    void Cloud_OnSynchronisationCompleteInternal(bool hasChanges)
    {
        Log("[User] Sync completed on frame: " + Time.frameCount);

        if (hasChanges)
        {
            CloudActionRequired = eCloudActionRequired.DownloadedDataReady;    
        }
        else if (CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData)
        {
            Log("[User] Assuming there was a Conflict, and it has been resolved with local data so nothing more to do apply");
            CloudActionRequired = eCloudActionRequired.None;
        }
    }

    /// <summary>
    /// To be called by subclasses when they are ready to receive saved data from the cloud
    /// </summary>
    public void ApplyDownloadedData()
    {
        // Data is copied before the state check, and the subclass is notified afterwards in every
        // case. On the normal path the state is already None when Cloud_OnDataDownloaded runs, so
        // cloud writes made there are accepted.
        Log("[User] ApplyDownloadedData()");
        SaveFromCloud();

        switch (CloudActionRequired)
        {
                // Standard sucess
            case eCloudActionRequired.None:
            case eCloudActionRequired.DownloadedDataReady:
                CloudActionRequired = eCloudActionRequired.None;
                break;

                // Should never happen
            case eCloudActionRequired.ProcessDownloadedDataPending:
            case eCloudActionRequired.ProcessingDownloadedData:
            case eCloudActionRequired.NotifyClientUpdateRequired:
            case eCloudActionRequired.ConflictResolution:
                Debug.LogError("Expected "+CloudActionRequired + " to be handled before calling this. Multiple sync requests been sent? or received out of order?");
                break;
        }

        Cloud_OnDataDownloaded();


    }


    /// <summary>
    /// The state stays ConflictResolution until the subclass calls the accept action. The wrapper
    /// then moves to ProcessingDownloadedData before passing the chosen document on, so the
    /// following completion lands in DownloadedDataReady or None.
    /// </summary>
    void Cloud_OnConflictOccurredInternal(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState)
    {
        Log("[User] Cloud_OnConflictOccurredInternal on frame: " + Time.frameCount);

        Action<CloudDocument> wrappedAcceptState = document =>
        {
            Log("[User] Cloud_OnConflictOccurredInternal Accepting state");
            CloudActionRequired = eCloudActionRequired.ProcessingDownloadedData;
            acceptState(document);
        };
            
        // Mark that this operation is in progress.
        CloudActionRequired = eCloudActionRequired.ConflictResolution;

        Cloud_OnConflictOccurred(local, remote, wrappedAcceptState);
    }

    void Cloud_OnDataRequiresUpgradeInternal(int savedVersion,Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument)
    {
        Log("[User] Cloud_OnDataRequiresUpgradeInternal()");
        // Example: a client at version 3 passes saved version 2, or an equal 3, to the subclass to
        // upgrade, while a saved version of 4 leads to the update notice.
        if (CloudDataStructureVersion >= savedVersion)
        {
            Cloud_OnDataRequiresUpgrade(savedVersion, content,storeUpgradedDocument);
            return;
        }

        // If we get to here it is because the saved local data contains a data format version that is newer
        // than the one this client version supports.

        Log("[User] *Local* cloud data has newer version than client - has an older version of the app been installed over the top of a newer one?");
        CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
        Cloud_OnClientUpgradeRequired();
    }


    /// <summary>
    /// Subclasses call this after telling the user about a required update. It returns the state to
    /// None so syncs can run again.
    /// </summary>
    protected void Cloud_OnRequireUpdateNotified()
    {
        Log("[User] Cloud_OnRequireUpdateNotified()");
        CloudActionRequired = eCloudActionRequired.None;
    }

    protected void Cloud_OnSynchronisationErrorInternal(FuzzNetClient.FuzzNetError error)
    {
        // An incompatible-client error follows the same notify path as newer local data. Other
        // errors go to the subclass after the state reset below.
        var incompatibleClientError = error as IncompatibleClientError;
        if (incompatibleClientError != null)
        {
            Log("[User] eCloudActionRequired.NotifyClientUpdateRequired()");
            CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
            Cloud_OnClientUpgradeRequired();
        }
        else
        {            
            LogError("[User] Cloud synchronization error type:" + error.GetType().Name + " message: " + error.message);
            // The failed sync has ended, so a resumed download or an accepted conflict no longer
            // holds later syncs back.
            if (CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData)
            {
                CloudActionRequired = eCloudActionRequired.None;
            }
            Cloud_OnSynchronisationError(error);
        }
    }

    /// <summary>
    /// Begin the process of switching a local installation of the client to work with a different Facebook account.
    /// Warning! This process is destructive and will result in all local data being wiped!
    /// </summary>
    /// <param name="lContinueWithFacebookLoginAction">
    /// Specify an action which will start the logging in process with Facebook. This will be fired at the correct point in the logic
    /// of the operation.
    /// </param>
    /// <param name="lOnComplete"> lOnComplete will provide a cosntructive FuzzNetError if something happened, else null if it was a success </param>
    public void BeginSwitchFacebookAccount(Action lContinueWithFacebookLoginAction, Action<FuzzNetClient.FuzzNetError> lOnComplete)
    {
        // The operation is kept in a field until its completion callback clears it and forwards
        // the error, or null, to lOnComplete. It is given the subclass's upgrade and error
        // handlers. Starting another switch replaces the stored reference.
        Log("[User] BeginSwitchFacebookAccount");

        m_CurrentResetOperation = new SwitchFacebookAccountOperation(lContinueWithFacebookLoginAction,
            Cloud_OnDataRequiresUpgrade, Cloud_OnSynchronisationError, lError =>
        {
            m_CurrentResetOperation = null;
            lOnComplete(lError);
        });

        m_CurrentResetOperation.Start();
    }


    protected static void Log(string lMsg)
    {
        MoonBug.Log(lMsg);
    }
    protected static void LogWarning(string lMsg)
    {
        MoonBug.LogWarning(lMsg);
    }
    protected static void LogError(string lMsg)
    {
        MoonBug.LogError(lMsg);
    }

    #endregion
    #region Storage adapters

    /// <summary>
    /// Persists the cloud manager's local copy in ObscuredPrefs. A missing name reads as an empty
    /// string, and Save flushes the whole prefs store, including any pending settings.
    /// </summary>
    public class ObscuredStorageAdapter : CloudDocumentManager.StorageAdaptor
    {

        protected override string GetString(string name)
        {
            return ObscuredPrefs.GetString(name, string.Empty);
        }

        protected override void SetString(string name, string value)
        {
            ObscuredPrefs.SetString(name, value);
        }

        protected override void Save()
        {
            ObscuredPrefs.Save();
        }

    }
    #endregion


}
