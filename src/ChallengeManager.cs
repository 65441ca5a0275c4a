using System;
using UnityEngine;

/// <summary>
/// Per-character challenges: run totals are added up in cloud settings "Challenge.&lt;stat&gt;" (stat
/// names like "Coins_Miderel") and each goal of Resources/Challenges.txt (id|stat|target|coin
/// reward) pays its coins once when its stat reaches the target.
/// </summary>
public class ChallengeManager : SingletonMonoBehaviour<ChallengeManager>
{
    public enum ChallengeGoalType
    {
        Coins,
        Distance,
        Score
    }

    public class ChallengeStats
    {
        public void AddToStats(string lKey, float lValue)
        {
            User.Instance.SetSettingCloud("Challenge." + lKey, GetStat(lKey) + lValue);
        }

        public float GetStat(string lKey)
        {
            float lValue;
            User.Instance.GetSetting("Challenge." + lKey, out lValue);
            return lValue;
        }
    }

    public bool m_CanShowRewards = true;

    ChallengeStats m_Stats = new ChallengeStats();

    public ChallengeStats Stats { get { return m_Stats; } }

    public void CheckStatsForRewards()
    {
        TextAsset lGoals = Resources.Load("Challenges", typeof(TextAsset)) as TextAsset;
        foreach (string lLine in lGoals.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] lParts = lLine.Trim().Split('|');
            bool lRewarded;
            User.Instance.GetSetting("Challenge.Rewarded." + lParts[0], out lRewarded);
            if (!lRewarded && m_Stats.GetStat(lParts[1]) >= float.Parse(lParts[2]))
            {
                User.Instance.SetSettingCloud("Challenge.Rewarded." + lParts[0], true);
                User.Instance.IncrementSettingCloud("Currency_Coins", int.Parse(lParts[3]));
                Debug.Log("[Challenge] Completed " + lParts[0]);
            }
        }
    }
}
