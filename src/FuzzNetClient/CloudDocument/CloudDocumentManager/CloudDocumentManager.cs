/*
 * Keeps a named key-value document in local storage and synchronises it with a server copy through
 * a chain of asynchronous steps. Callers read with TryGet and write with Set. Writes made before
 * the first sync wait in a pool and are merged when Synchronise first loads the local state.
 * Synchronise runs one SynchroniseOperation at a time and queues one restart if it is called again
 * mid-run. The operation loads state, compares the server timestamp with the last sync time, and
 * downloads or uploads as needed. It raises events for conflicts, data upgrades and pauses, then
 * saves the local state and reports completion or error.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient.CloudDocument.Core;
using FuzzNetClient.MiniJSON;
using UnityEngine;

namespace FuzzNetClient.CloudDocument.CloudDocumentManager
{
    public class CloudDocumentManager
    {
        /// <summary>
        /// Persisted state for one document. lastSyncTime is the server timestamp of the last
        /// completed sync, or -1 before any sync. lastSaveTime is the time of the latest local
        /// edit; lastSaveTime &gt; lastSyncTime is how a sync detects unsent edits. In the shown
        /// code changedKeys is only logged and cleared.
        /// </summary>
        public class LocalDocumentState
        {
            public List<string> changedKeys;
            public string name;
            public Dictionary<string, object> content;
            public long lastSyncTime;
            public long lastSaveTime;
            public int dataStructureVersion;
        }

        /// <summary>
        /// Stores a LocalDocumentState as one serialised string. The three protected virtual
        /// methods default to PlayerPrefs and can be overridden to use another store.
        /// </summary>
        public class StorageAdaptor
        {
            protected virtual void SetString(string name, string value)
            {
                PlayerPrefs.SetString(name, value);
            }

            protected virtual string GetString(string name)
            {
                return PlayerPrefs.GetString(name, string.Empty);
            }

            protected virtual void Save()
            {
                PlayerPrefs.Save();
            }

            public void SaveLocalDocumentState(LocalDocumentState document)
            {
                // Save follows every write so the state is flushed at once rather than waiting for
                // a later PlayerPrefs save.
                SetString(GetLocalDocumentStorageKey(document.name), FuzzNetFullSerialiserBridge.Serialise(document));
                Save();
            }

            public LocalDocumentState LoadLocalDocumentState(string name)
            {
                string serialisedDocument = GetString(GetLocalDocumentStorageKey(name));

                // GetString returns string.Empty for a missing key, so both "never saved" and
                // "saved empty" yield null, which Step1 answers by creating a fresh state.
                if (serialisedDocument == string.Empty) {
                    return null;
                }
                
                return (LocalDocumentState) FuzzNetFullSerialiserBridge.Deserialise(typeof (LocalDocumentState), serialisedDocument);
            }

            protected string GetLocalDocumentStorageKey(string name)
            {
                // Each document name gets its own key, so managers with different names can share
                // one store.
                return "CloudDocument_" + name;
            }
        }

        public delegate void SynchronisationCompleteDelegate(bool hasChanges);

        public event SynchronisationCompleteDelegate OnSynchronisationComplete;

        public delegate void SynchronisationErrorDelegate(FuzzNetError error);

        public event SynchronisationErrorDelegate OnSynchronisationError;

        /// <summary>
        /// Listeners must call acceptState with either the local or the remote document. The remote
        /// one is recognised with == in Synchronise_StepResolveConflict, and only the first call is
        /// acted on.
        /// </summary>
        public delegate void SynchronisationConflictDelegate(CloudDocument.Core.CloudDocument local, CloudDocument.Core.CloudDocument remote, Action<CloudDocument.Core.CloudDocument> acceptState);

        public event SynchronisationConflictDelegate OnConflictOccurred;

        /// <summary>
        /// Raised when the stored dataStructureVersion differs from the one given to the
        /// constructor. The listener converts content and passes the result to
        /// storeUpgradedDocument, which resumes the sync at Step2; only the first call counts.
        /// </summary>
        public delegate void SynchronisationDataRequiresUpgradeDelegate(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument);

        public event SynchronisationDataRequiresUpgradeDelegate OnDataRequiresUpgrade;

        /// <summary>
        /// Raised after a download when Synchronise was asked to pause. The sync waits until
        /// resumeSynchronisation is called, and later calls are ignored with a warning.
        /// </summary>
        public delegate void SynchronisationPausedDelegate(Action resumeSynchronisation);

        public event SynchronisationPausedDelegate OnSynchronisationPaused;

        public string[] ListAllCloudKeys()
        {
            // Requires m_LocalDocument, which is set only once a Synchronise has run Step1; before
            // that this dereferences null.
            string[] arrayOut = new string[m_LocalDocument.content.Keys.Count];
            m_LocalDocument.content.Keys.CopyTo(arrayOut, 0);
            return arrayOut;
        }

        public bool TryGet<T>(string key, out T output)
        {
            //Cannot TryGet<T> when we have not yet had a chance to sync.
            if (m_LocalDocument == null) {
                Debug.LogError(
                    "[CloudDocumentManager] Local document not ready (TryGet<T>). Please Sync first!");
                output = default(T);
                return false;
            }

            if (m_LocalDocument.content.ContainsKey(key)) {
                // The stored object must pass 'is T'. For example, a boxed int read as long, or a
                // stored null, returns false with default(T).
                if (m_LocalDocument.content[key] is T) {
                    output = (T) m_LocalDocument.content[key];
                    return true;
                }
            }

            output = default(T);
            return false;
        }

        public void Set<T>(string key, T value)
        {
            //If we have not sync'd then put in a pre-data-structure version pool...
            if (m_LocalDocument == null) {
                // Before the first sync, writes to the same key overwrite each other;
                // Synchronise_Step1 merges the pool.
                if (m_PreSyncPool == null) {
                    m_PreSyncPool = new Dictionary<string, object>();
                }

                m_PreSyncPool[key] = value;
            }
            else {
                m_LocalDocument.content[key] = value;
                // changedKeys holds each key once, however many times it is set.
                if (m_LocalDocument.changedKeys.Contains(key) == false) {
                    m_LocalDocument.changedKeys.Add(key);
                }

                // Setting lastSaveTime to now puts it ahead of lastSyncTime, so the next sync's
                // Step4 takes the upload path. The change stays in memory until a later sync's
                // Step1 or Step7 saves it.
                m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
            }

        }

        private string m_Name;
        private int m_DataStructureVersion;
        private LocalDocumentState m_LocalDocument;
        private Dictionary<string, object> m_PreSyncPool;

        private StorageAdaptor m_Storage;

        private AuthenticatedFuzzNetter m_FuzzNetter;

        /// <summary>
        /// Non-null only while a sync runs, so it limits Synchronise to one operation at a time.
        /// </summary>
        private SynchroniseOperation m_CurrentOperation;

        /// <summary>
        /// A null engine falls back to the PlayerPrefs-backed StorageAdaptor. m_LocalDocument stays
        /// null until the first Synchronise, so until then TryGet fails and Set pools its values.
        /// </summary>
        public CloudDocumentManager(string name, int dataStructureVersion, AuthenticatedFuzzNetter fuzzNetter, StorageAdaptor engine = null)
        {
            m_Name = name;
            m_DataStructureVersion = dataStructureVersion;
            m_LocalDocument = null;

            m_FuzzNetter = fuzzNetter;

            m_Storage = engine;
            if (m_Storage == null) {
                m_Storage = new StorageAdaptor();
            }
        }

        /// <summary>
        /// shouldPauseAfterDownload makes the run raise OnSynchronisationPaused after a download
        /// and wait for it. completeCallback receives true on completion and false on error.
        /// </summary>
        public void Synchronise(bool shouldPauseAfterDownload = false, Action<bool> completeCallback = null)
        {
          
            if (m_CurrentOperation == null) {
                // The internal handler is combined with the caller's callback. Delegate
                // combination ignores a null callback, and the handler runs first, so the slot is
                // already cleared when the caller is told.
                m_CurrentOperation = new SynchroniseOperation(this, shouldPauseAfterDownload, CurrentSyncOperationComplete + completeCallback);
                m_CurrentOperation.Begin();                
            }
            else {
                // A call during a running sync starts no second run. It requests one restart after
                // the current run, keeps a pause request if any caller asked for one, and collects
                // every callback for that restart.
                m_ImmediatelyRestartSyncWhenComplete = true;
                if (shouldPauseAfterDownload) {
                    m_ImmediateRestartShouldPauseAfterDownload = shouldPauseAfterDownload;
                }

                if (completeCallback != null) {
                    m_ImmediateRestartCallbacks += completeCallback;
                }

                Debug.LogError(
                    "[CloudDocumentManager] Synchronisation already in progress (with DebugState: " +
                    m_CurrentOperation.CurrentDebugStatus + ", hash code: '" + m_CurrentOperation.GetHashCode() + "')");
            }
        }

        private bool m_ImmediatelyRestartSyncWhenComplete;
        private bool m_ImmediateRestartShouldPauseAfterDownload;
        private Action<bool> m_ImmediateRestartCallbacks;

        /// <summary>
        /// Runs on both success and error, freeing the slot so a queued restart can begin.
        /// </summary>
        private void CurrentSyncOperationComplete(bool success)
        {
            ClearCurrentSyncOperation();

            if (m_ImmediatelyRestartSyncWhenComplete) {
                // The restart uses the collected pause flag and callbacks, and the queue is
                // emptied once it has been begun.
                Synchronise(m_ImmediateRestartShouldPauseAfterDownload, m_ImmediateRestartCallbacks);
                m_ImmediatelyRestartSyncWhenComplete = false;
                m_ImmediateRestartShouldPauseAfterDownload = false;
                m_ImmediateRestartCallbacks = null;
            }
        }

        private void ClearCurrentSyncOperation()
        {
            m_CurrentOperation = null;
        }

        private void FireConflictEvent(CloudDocument.Core.CloudDocument incomingDocument, Action<CloudDocument.Core.CloudDocument> callback)
        {
            if (OnConflictOccurred != null) {
                
                // The local side carries lastSyncTime as its timestamp and shares the live content
                // dictionary rather than a copy.
                var localDocument = ConstructLocalCloudDocument();

                // hasRan makes the accept callback act only once, so a listener that calls it
                // twice cannot drive the operation down two paths.
                bool hasRan = false;
                OnConflictOccurred(localDocument, incomingDocument,
                    (CloudDocument.Core.CloudDocument chosenDocument) => {
                        if(hasRan == true) return; 
                        hasRan = true;
                        
                        callback(chosenDocument);
                    });
            }
            else {
                Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnConflictOccurred event on CloudDocumentManager:" + this.GetHashCode());
            }
        }

        private void FireSynchronisationError(FuzzNetError fuzzNetError)
        {
            if (OnSynchronisationError != null) {
                OnSynchronisationError(fuzzNetError);
            }
            else {
                Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnSynchronisationError event.");
            }
        }

        private CloudDocument.Core.CloudDocument ConstructLocalCloudDocument()
        {
            return ConstructLocalCloudDocument(m_LocalDocument.lastSyncTime);
        }

        /// <summary>
        /// Wraps the live local content under this manager's name with the given timestamp. Step2
        /// uses this to present local data stamped with the server's timestamp when the two match.
        /// </summary>
        private CloudDocument.Core.CloudDocument ConstructLocalCloudDocument(long timestamp)
        {
            return new CloudDocument.Core.CloudDocument
            {
                Name = this.m_Name, Timestamp = timestamp, Content = m_LocalDocument.content
            };
        }

        /// <summary>
        /// One run of the sync. Each step sets CurrentDebugStatus, which Synchronise logs when a
        /// second call arrives. Steps call each other directly or from request and event callbacks.
        /// A run ends through FireSynchronisationComplete or FireSynchronisationError, is replaced
        /// after a session change, or stops at a listener event until its callback is called.
        /// </summary>
        private class SynchroniseOperation
        {          
            private CloudDocumentManager CDM;

            /// <summary>
            /// Reported to OnSynchronisationComplete as hasChanges. It is set when server content
            /// is downloaded or adopted, and cleared when a conflict keeps the local document.
            /// </summary>
            private bool m_WillResultInChanges;

            public enum DebugStatus
            {
                Begin,
                Step1,
                Step2,
                Step2_WaitingForTimestamp,
                Step2_ActingOnTimestamp,
                Step3,
                Step3_WaitingForDocument,
                Step3_ActingOnDocument,
                Step3_WaitingForUnPause,
                Step4,
                Step5,
                Step6,
                Step6_WaitingForSet,
                Step6_ActingOnSet,
                Step7,
                WaitingForConflictResolution,
                WaitingForDataUpgrade,
                AbandonedDueToSessionChange,
                Complete,
                Error
            }

            public DebugStatus CurrentDebugStatus { get; private set; }

            private Action<bool> m_OperationCompleteCallback;

            /// <summary>
            /// Set when the server's timestamp is older than the last sync. It forces a download in
            /// Step3 and a conflict in Step5, whatever the timestamps say then.
            /// </summary>
            private bool serverIsOlderConflict = false;

            /// <summary>
            /// Also passed on when the run restarts after a session change.
            /// </summary>
            private bool shouldPauseAfterDownload;

            public void Begin()
            {
                CurrentDebugStatus = DebugStatus.Begin;
                Synchronise_Step1();
            }

            public SynchroniseOperation(CloudDocumentManager parent, bool shouldPauseAfterDownload, Action<bool> operationCompleteCallback)
            {
                CDM = parent;
                m_OperationCompleteCallback = operationCompleteCallback;
                this.shouldPauseAfterDownload = shouldPauseAfterDownload;
            }

            private void Synchronise_Step1()
            {
                CurrentDebugStatus = DebugStatus.Step1;

                // The local state is loaded at most once per manager; later syncs reuse the
                // in-memory copy and save it in the else branch.
                if (CDM.m_LocalDocument == null) {
                    //Load current state...
                    CDM.m_LocalDocument = CDM.m_Storage.LoadLocalDocumentState(CDM.m_Name);

                    if (CDM.m_LocalDocument == null) {
                        // A new state has lastSyncTime -1 and lastSaveTime now, so it counts as
                        // having unsent edits and Step4 will go on to Step5.
                        CDM.m_LocalDocument = new LocalDocumentState()
                        {
                            name = CDM.m_Name,
                            lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow),
                            lastSyncTime = -1,
                            content = new Dictionary<string, object>(),
                            changedKeys = new List<string>(),
                            dataStructureVersion = CDM.m_DataStructureVersion
                        };
                    }

                    // Merged after loading so values set before the first sync win over stored
                    // ones; Set marks them as edits, so they are uploaded.
                    if (CDM.m_PreSyncPool != null) {
                        foreach (string k in CDM.m_PreSyncPool.Keys) {
                            CDM.Set(k, CDM.m_PreSyncPool[k]);
                        }
                        // Cleared so the pooled values are applied only once.
                        CDM.m_PreSyncPool = null;
                    }

                    //If data-structure has changed check to see if our code can handle the upgrade...
                    bool hasHandledDataStructureChange = false;
                    // Example: a state saved with version 2, in a manager built with version 3,
                    // raises OnDataRequiresUpgrade(2, content, callback). The callback replaces
                    // content, records version 3 and bumps lastSaveTime, so the upgraded data will
                    // be uploaded.
                    if (CDM.m_LocalDocument.dataStructureVersion != CDM.m_DataStructureVersion) {
                        if (CDM.OnDataRequiresUpgrade != null) {
                            bool hasRan = false;

                            CurrentDebugStatus = DebugStatus.WaitingForDataUpgrade;

                            CDM.OnDataRequiresUpgrade(CDM.m_LocalDocument.dataStructureVersion, CDM.m_LocalDocument.content,
                                (Dictionary<string, object> newContent) => {
                                    if (hasRan == true) return;
                                    hasRan = true;

                                    CDM.m_LocalDocument.content = newContent;
                                    CDM.m_LocalDocument.dataStructureVersion = CDM.m_DataStructureVersion;
                                    CDM.m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
                                    Synchronise_Step2();
                                });
                        }
                        else {
                            // Without a listener only this error is logged, and Step2 is not
                            // reached from here.
                            Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnDataRequiresUpgrade event.");
                        }

                        hasHandledDataStructureChange = true;
                    }

                    // Returning here means Step2 runs only from the upgrade callback, not also
                    // from this method.
                    if (hasHandledDataStructureChange) {
                        return;
                    }

                } else {
                    // When the state is already in memory it is persisted first, so edits since
                    // the last save survive a sync that does not finish.
                    CDM.m_Storage.SaveLocalDocumentState(CDM.m_LocalDocument);
                }

                Synchronise_Step2();
            }

            /// <summary>
            /// The session id is captured in Step2. Step3, Step5 and Step6 compare against it, so a
            /// login or logout mid-run restarts the sync.
            /// </summary>
            private string associatedSessionId = null;

            private void Synchronise_Step2()
            {
                CurrentDebugStatus = DebugStatus.Step2;

                var getTimestampRequest = new GetTimestamp()
                {
                    Name = CDM.m_Name,
                    DataStructureVersion = CDM.m_DataStructureVersion
                };

                if (CDM.m_FuzzNetter.Session != null) {
                    associatedSessionId = CDM.m_FuzzNetter.Session.SessionId;
                }
                else {
                    associatedSessionId = null;
                }

                CurrentDebugStatus = DebugStatus.Step2_WaitingForTimestamp;
                CDM.m_FuzzNetter.Send(getTimestampRequest, new BasicFuzzNetter.Options() {networkErrorAsFuzzNetError = true});
                getTimestampRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest request) => {
                    CurrentDebugStatus = DebugStatus.Step2_ActingOnTimestamp;

                    bool shouldReceiveDocument = true;
                    TimestampResponse response = null;

                    if (request.fuzznetError != null) {
                        // NoSuchDocumentError means the server has no copy yet. Nothing is
                        // downloaded, and the local document goes on to Step4 with its own
                        // lastSyncTime.
                        if (request.fuzznetError is NoSuchDocumentError) {
                            shouldReceiveDocument = false;
                        } else {
                            FireSynchronisationError(request.fuzznetError);
                            return;
                        }
                    }
                    else {
                        response = request.fuzznetResponse as TimestampResponse;
                        // Example: a lastSyncTime of 500 and a server timestamp of 300 means the
                        // server is behind. The document is still downloaded, and Step5 treats it
                        // as a conflict.
                        if (response.Timestamp < CDM.m_LocalDocument.lastSyncTime) {
                            Debug.LogError("[CloudDocumentManager] Server Sync Timestamp is older. Forcing a conflict.");
                            serverIsOlderConflict = true;
                            Synchronise_Step3();
                            return;
                        }
                    }

                    //Otherwise is server, most recent sync time...
                    if (shouldReceiveDocument && response.Timestamp > CDM.m_LocalDocument.lastSyncTime) {
                        // Example with lastSyncTime 500: a server timestamp of 700 downloads the
                        // document. A server timestamp of 500 skips the download, and Step4 gets
                        // the local content stamped 500.
                        Synchronise_Step3();
                    }
                    else if (response != null) {
                        Synchronise_Step4(CDM.ConstructLocalCloudDocument(response.Timestamp));
                    }
                    else {
                        // Reached only when the server has no document, so the local content goes
                        // on with its existing lastSyncTime.
                        Synchronise_Step4(CDM.ConstructLocalCloudDocument());
                    }
                };
            }

            private void Synchronise_Step3()
            {
                CurrentDebugStatus = DebugStatus.Step3;

                //Check that the FuzzNetter hasn't logged in or out since beginning the entire operation...
                if (SessionHasChanged()) {
                    // The abandoned operation's completion callback is not called. A fresh
                    // operation starts from Step1 with only the pause flag carried over.
                    CDM.ClearCurrentSyncOperation();
                    CDM.Synchronise(shouldPauseAfterDownload);
                    return;
                }

                var getDocumentRequest = new GetDocument()
                {
                    Name = CDM.m_Name,
                    DataStructureVersion = CDM.m_DataStructureVersion
                };

                CDM.m_FuzzNetter.Send(getDocumentRequest, new BasicFuzzNetter.Options() {networkErrorAsFuzzNetError = true});

                CurrentDebugStatus = DebugStatus.Step3_WaitingForDocument;
                getDocumentRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest request) => {
                    CurrentDebugStatus = DebugStatus.Step3_ActingOnDocument;
                    if (request.fuzznetError != null) {
                        FireSynchronisationError(request.fuzznetError);
                        return;
                    }

                    // Set before any pause or conflict, so a download counts as a change unless a
                    // later conflict keeps the local document.
                    m_WillResultInChanges = true;

                    // When pausing, Step4 runs only from the resume callback, and only on its
                    // first call.
                    if (shouldPauseAfterDownload) {
                        bool alreadyCalled = false;
                        CurrentDebugStatus = DebugStatus.Step3_WaitingForUnPause;
                        CDM.OnSynchronisationPaused(() => {
                            if (alreadyCalled) {
                                Debug.LogWarning("[CloudDocumentManager] Calling Resume multiple times following OnSynchronisationPaused event. Ignoring all but first call.");
                                return;
                            }
                            alreadyCalled = true;

                            Synchronise_Step4((request.fuzznetResponse as GetDocumentResponse).Document);
                        });
                    }
                    else {
                        Synchronise_Step4((request.fuzznetResponse as GetDocumentResponse).Document);
                    }
                };
            }

            private void Synchronise_Step4(CloudDocument.Core.CloudDocument incomingDocument)
            {
                CurrentDebugStatus = DebugStatus.Step4;

                // Step5 is needed when there are local edits since the last sync, or a forced
                // conflict; otherwise the incoming document is adopted as is. Example:
                // lastSaveTime 600 with lastSyncTime 500 goes to Step5, while lastSaveTime 500
                // adopts the incoming document.
                if (CDM.m_LocalDocument.lastSaveTime > CDM.m_LocalDocument.lastSyncTime || serverIsOlderConflict) {
                    Synchronise_Step5(incomingDocument);
                }
                else {
                    Synchronise_Step7(incomingDocument);
                }
            }

            private void Synchronise_Step5(CloudDocument.Core.CloudDocument incomingDocument)
            {
                CurrentDebugStatus = DebugStatus.Step5;

                //Check that the FuzzNetter hasn't logged in or out since beginning the entire operation...
                if (SessionHasChanged()) {
                    CDM.ClearCurrentSyncOperation();
                    CDM.Synchronise(shouldPauseAfterDownload);
                    return;
                }
                
                // A newer incoming timestamp means both sides changed since the last sync.
                // Example: with lastSyncTime 500 and local edits, a server timestamp of 700 raises
                // a conflict, while 500 uploads with 500 as the safety timestamp.
                if (incomingDocument.Timestamp > CDM.m_LocalDocument.lastSyncTime || serverIsOlderConflict == true) {
                    Synchronise_StepResolveConflict(incomingDocument);
                }
                else {
                    Synchronise_Step6(incomingDocument.Timestamp);
                }
            }

            private void Synchronise_StepResolveConflict(CloudDocument.Core.CloudDocument incomingDocument)
            {
                CurrentDebugStatus = DebugStatus.WaitingForConflictResolution;
                CDM.FireConflictEvent(incomingDocument, (CloudDocument.Core.CloudDocument chosenDocument) => {
                    // The listener's choice is compared with == against the downloaded document.
                    // Any other document, including the local one, leads to an upload of the
                    // current local content, not of the chosen object.
                    if (chosenDocument == incomingDocument) {
                        m_WillResultInChanges = true;
                        Synchronise_Step7(incomingDocument);
                    }
                    else {
                        m_WillResultInChanges = false;
                        Synchronise_Step6(incomingDocument.Timestamp);
                    }
                });
            }

            /// <summary>
            /// safetyTimestamp is the server timestamp this upload is based on, sent as
            /// SetDocument.Timestamp.
            /// </summary>
            private void Synchronise_Step6(long safetyTimestamp)
            {
                CurrentDebugStatus = DebugStatus.Step6;

                //Check that the FuzzNetter hasn't logged in or out since beginning the entire operation...
                if (SessionHasChanged()) {
                    CDM.ClearCurrentSyncOperation();
                    CDM.Synchronise(shouldPauseAfterDownload);
                    return;
                }

                // The upload sends the full live content, not only changedKeys, which are just
                // logged.
                var localDocument = CDM.ConstructLocalCloudDocument();

                string serialisedLocalDocument = FuzzNetFullSerialiserBridge.Serialise(typeof(CloudDocument.Core.CloudDocument), localDocument);
                
                Debug.Log("[CloudDocumentManager] Triggering SetDocument because SaveTime (" + CDM.m_LocalDocument.lastSaveTime + ") is newer than SyncTime (" + CDM.m_LocalDocument.lastSyncTime + ")");
                Debug.Log("[CloudDocumentManager] SetDocument has changes to the following keys: " + string.Join(", ", CDM.m_LocalDocument.changedKeys.ToArray()));

                var setDocumentRequest = new SetDocument()
                {
                    Name = CDM.m_Name,
                    Timestamp = safetyTimestamp,
                    DataStructureVersion = CDM.m_DataStructureVersion,
                    Content = localDocument
                };

                CDM.m_FuzzNetter.Send(setDocumentRequest, new BasicFuzzNetter.Options() {networkErrorAsFuzzNetError = true});

                CurrentDebugStatus = DebugStatus.Step6_WaitingForSet;

                setDocumentRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest request) => {
                    CurrentDebugStatus = DebugStatus.Step6_ActingOnSet;
                    if (request.fuzznetError != null) {
                        if (request.fuzznetError is DocumentConflictError) {
                            var conflictError = request.fuzznetError as DocumentConflictError;
                            // The server's copy goes back to conflict resolution. Keeping local
                            // again sends another upload, now based on that newer server
                            // timestamp.
                            Synchronise_StepResolveConflict(conflictError.Document);
                        }
                        else {
                            FireSynchronisationError(request.fuzznetError);
                        }
                        return;
                    }

                    // On success the server's new timestamp becomes lastSyncTime. Passing null
                    // tells Step7 to keep the local content.
                    Synchronise_Step7(null, (request.fuzznetResponse as TimestampResponse).Timestamp);
                };
            }

            /// <summary>
            /// Finishes a run: clears changedKeys, records the new sync time, adopts incoming
            /// content if given, saves and reports completion.
            /// </summary>
            private void Synchronise_Step7(CloudDocument.Core.CloudDocument incomingDocument, long timestamp = -1)
            {
                CurrentDebugStatus = DebugStatus.Step7;

                CDM.m_LocalDocument.changedKeys.Clear();

                if (incomingDocument == null) {
                    CDM.m_LocalDocument.lastSyncTime = timestamp;
                }
                else {
                    CDM.m_LocalDocument.lastSyncTime = incomingDocument.Timestamp;
                    CDM.m_LocalDocument.content = incomingDocument.Content; 
                }

                // Clamps lastSaveTime so the next sync does not see unsent edits. Example:
                // lastSaveTime 1000 and a server timestamp of 900 sets lastSaveTime to 900, and
                // 900 > 900 is false in Step4.
                if (CDM.m_LocalDocument.lastSaveTime > CDM.m_LocalDocument.lastSyncTime) {
                    CDM.m_LocalDocument.lastSaveTime = CDM.m_LocalDocument.lastSyncTime;
                }

                CDM.m_Storage.SaveLocalDocumentState(CDM.m_LocalDocument);

                FireSynchronisationComplete();
            }

            /// <summary>
            /// Compares against the id captured in Step2. Two nulls are equal, so staying logged
            /// out counts as unchanged.
            /// </summary>
            private bool SessionHasChanged()
            {
                string currentSessionId = null;
                if (CDM.m_FuzzNetter.Session != null) {
                    currentSessionId = CDM.m_FuzzNetter.Session.SessionId;
                }

                if (associatedSessionId != currentSessionId) {
                    CurrentDebugStatus = DebugStatus.AbandonedDueToSessionChange;
                    Debug.LogWarning(
                        "[CloudDocumentManager] Session has changed during a synchronisation operation. Restarting operation.");
                    return true;
                }

                return false;
            }

            private void FireSynchronisationComplete()
            {
                CurrentDebugStatus = DebugStatus.Complete;
                if (CDM.OnSynchronisationComplete != null) {
                    CDM.OnSynchronisationComplete(m_WillResultInChanges);
                }
                else {
                    Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnSynchronisationComplete event. Document Manager HashCode:" + CDM.GetHashCode());
                }
                // Tells the manager the run has ended, which frees the slot and starts any queued
                // restart; this happens even with no OnSynchronisationComplete listener.
                m_OperationCompleteCallback(true);
            }

            private void FireSynchronisationError(FuzzNetError error)
            {
                CurrentDebugStatus = DebugStatus.Error;
                CDM.FireSynchronisationError(error);
                // The manager is told the run has ended after an error as well, so later
                // Synchronise calls start fresh.
                m_OperationCompleteCallback(false);
            }

        }


    }



}
