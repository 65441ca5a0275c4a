using UnityEngine;

/// <summary>
/// Front of the device's games service (achievements and OS leaderboards). The service itself is
/// out of reach here, so its side is printed to the log.
/// </summary>
public class FFAchievementManager : SingletonMonoBehaviour<FFAchievementManager>
{
    // Runs needed for ranks 1, 2 and 3 of a triple challenge.
    static readonly int[] TRIPLE_TARGETS = { 10, 50, 100 };

    public bool LoggedIn { get; private set; }

    void Start()
    {
        LoggedIn = true;
        Debug.Log("[Achievements] Signed in to the games service");
    }

    /// <summary>
    /// Counts one more run towards lAchievementId; each rank is unlocked on reaching its target
    /// as the achievement named string.Format(lFormat, rank).
    /// </summary>
    public void CompleteChallengeTriple(string lAchievementId, string lFormat)
    {
        int lCount = User.Instance.IncrementSetting(lAchievementId, 1);
        for (int i = 0; i < TRIPLE_TARGETS.Length; ++i)
        {
            if (lCount == TRIPLE_TARGETS[i])
            {
                Debug.Log("[Achievements] Unlocked " + string.Format(lFormat, i + 1));
            }
        }
    }

    public void UpdateLeaderboard(string lLeaderboard, int lScore)
    {
        if (LoggedIn)
        {
            Debug.Log(string.Format("[Achievements] Leaderboard {0} score {1} submitted", lLeaderboard, lScore));
        }
    }

    public void ShowLeaderboards()
    {
        Debug.Log("Leaderboards shown");
    }
}
