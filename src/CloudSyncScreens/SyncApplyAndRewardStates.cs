/*
 * Two sync jobs, each with Start and an Update that returns true while more ticks are needed: one
 * applies downloaded data, and the other waits for a pending Facebook reward.
 */
namespace CloudSyncScreens
{
    /// <summary>
    /// Apply settings received from the cloud server.
    /// </summary>
    public class SyncApplyDownloadedDataState : ISyncJob
    {
        public void Start()
        {
        }

        public bool Update()
        {
            // Applies the data on the first tick and returns false, so the job ends after one
            // Update.
            User.Instance.ApplyDownloadedData();
            return false;
        }
    }

    /// <summary>
    /// Wait until we have finished attempted to process a pending facebook reward.
    /// </summary>
    public class SyncFacebookRewardState : ISyncJob
    {
        private enum eState
        {
            None,
            WaitForFacebookReward,
            Complete
        }

        private eState m_State;

        public void Start()
        {
            // Opens the reward screen only when no reward has arrived yet; otherwise the job is
            // complete at once.
            if (!FacebookReward.Instance.RewardReceived)
            {
                m_State = eState.WaitForFacebookReward;

                FacebookReward.Instance.ShowMenu();
            }
            else
            {
                m_State = eState.Complete;
            }
        }

        public bool Update()
        {
            // Polls once per tick. Before Start the state is None, so Update keeps returning true
            // without polling.
            if (m_State == eState.WaitForFacebookReward)
            {
                if (FacebookReward.Instance.RewardReceived)
                {
                    m_State = eState.Complete;
                }
            }

            return m_State != eState.Complete;
        }
    }
}
