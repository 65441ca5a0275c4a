/*
 * Runs one cloud sync job behind a loading screen. The caller sets the job with
 * InitialiseWithState, ShowMenu starts it, and the screen's Update ticks it each frame while this
 * screen is on top. Once the job is finished and more than one real second has passed since
 * showing, GameController ends the sync. SyncSwitchFacebookAccountsState is one such job: it wraps
 * an asynchronous account switch in a coroutine that waits for the completion callback.
 */
using System;
using FuzzNetClient;
using ResourceMan;
using UnityEngine;

namespace CloudSyncScreens
{
    public class SyncSwitchFacebookAccountsState : ISyncJob
	{
		Action m_ContinueWithFacebookLoginAction;

		private System.Collections.IEnumerator m_Job;
		private bool m_WaitingForReset;
		private int m_RetryCount;
		private Action<bool> m_OnCompleteCallback;

		public SyncSwitchFacebookAccountsState(Action lContinueWithFacebookLoginAction, Action<bool> lOnCompleteCallback)
		{
			m_ContinueWithFacebookLoginAction = lContinueWithFacebookLoginAction;
			m_OnCompleteCallback = lOnCompleteCallback;
		}

		// Operations to run as a coroutine
		System.Collections.IEnumerator Job()
		{
            // The flag is set before the call so that a callback which fires during
            // BeginSwitchFacebookAccount has already cleared it, and the wait loop is skipped.
            m_WaitingForReset = true;
			User.Instance.BeginSwitchFacebookAccount(m_ContinueWithFacebookLoginAction, OnResetOperationComplete);

            while (m_WaitingForReset)
			{
				yield return null;
			}
		}

        //	Result of the reset (either success or not).
        void OnResetOperationComplete(FuzzNetError lError)
        {
            // Both outcomes clear the wait flag, which ends the coroutine on its next step, and
            // report success or failure to the completion callback.
            if (lError == null)
            {
                m_WaitingForReset = false;
                m_OnCompleteCallback(true);
            }
            else
            {
                Debug.LogError("Attempted reset operation failed... continuing anyway with a blank account, the user should try and log in again. Error:" + lError.message);
                m_WaitingForReset = false;
                m_OnCompleteCallback(false);
            }
        }

        public void Start()
        {
            m_Job = Job();
        }

        public bool Update()
        {
            // Start must have run first, since it creates m_Job. Cloud actions are pumped every
            // tick before the job advances, and false means the wait loop has ended.
            User.Instance.HandleCloudAction();

            return m_Job.MoveNext();
        }
    }

    /// <summary>
    /// Perform part of the cloud sync. Will contain transition to a different screen and then contained updates.
    /// </summary>
    public class CloudSynchronisingScreen : UISingletonScreen<CloudSynchronisingScreen>
    {
        [SerializeField]
        [ResManAsset(null, ".png")]
        private string m_LoadingScreenPath;

        [SerializeField]
        private Context m_LoadingScreenContext;

        [SerializeField]
        private UITexture m_Background;

        private float m_ShownTime;

        private ISyncJob m_SyncJob;

        protected override string m_ScreenName { get { return "CloudSynchronising"; } }

        public void InitialiseWithState(ISyncJob lJob)
        {
            m_SyncJob = lJob;
        }

        public override void ShowMenu()
        {
            base.ShowMenu();

            Debug.Log("Starting cloud sync state:" + m_SyncJob.GetType().Name);
            // m_SyncJob must be set by InitialiseWithState before showing.
            m_SyncJob.Start();

            // realtimeSinceStartup keeps the one-second minimum independent of Time.timeScale.
            m_ShownTime = Time.realtimeSinceStartup;
            m_Background.mainTexture = ResMan.Instance.LoadObjectWithContext<Texture2D>(m_LoadingScreenContext, m_LoadingScreenPath);
        }

        public override void HideMenu()
        {
            base.HideMenu();

            Resources.UnloadAsset(m_Background.mainTexture);
            m_Background.mainTexture = null;
        }

        private void Update()
        {
            if (IsScreenActive)
            {
                if (m_SyncJob != null)
                {
                    // A job is ticked only while this screen is on top, and it is dropped once its
                    // Update returns false.
                    if (TopScreen == this && !m_SyncJob.Update())
                    {
                        m_SyncJob = null;
                    }
                }

                // Put an enforced 1s minimum on this screen showing, while it has top of the stack and the synchronisation operation has completed.
                if (m_SyncJob == null && TopScreen == this && (Time.realtimeSinceStartup - m_ShownTime) > 1.0f)
                {
                    // Example: a job that ends after 0.3 s still keeps the screen up until more
                    // than 1.0 s has passed.
                    GameController.Instance.EndCloudSync();
                }
            }
        }

        protected override void BackButton()
        {
            MoonBug.Log("Ignored back button in " + ScreenName, false);
        }
    }
}
