/*
 * Start reads the mission lines and subscribes to GameController's state changes. When a run
 * enters Result, CheckRun rebuilds the active missions from settings, adds that run's score, coins
 * or distance, and swaps any completed mission for the next one in file order. It then saves the
 * active names. The settings used are "Missions.Active" (names joined by commas),
 * "Missions.Counter.<name>", "Missions.Next" and "Missions.Score". Completed missions pile up in
 * m_CompletedLastRun until ClearSessionList empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps three missions active, drawn in order from Resources/Missions.txt, and checks them against
/// each run when its results begin. Completed missions give points (every kPointsPerLevel points is
/// a level) and rare ones a gem bonus. Progress lives in cloud settings "Missions.*".
/// </summary>
public class MissionManager : SingletonMonoBehaviour<MissionManager>
{
    const int kActiveCount = 3;
    /// <summary>
    /// Level is the integer division of points by this value, so 25 points is level 2.
    /// </summary>
    const int kPointsPerLevel = 10;

    List<string> m_Lines = new List<string>();
    List<Mission> m_CompletedLastRun = new List<Mission>();

    public int CurrentLevel
    {
        get
        {
            int lScore;
            User.Instance.GetSetting("Missions.Score", out lScore);
            return lScore / kPointsPerLevel;
        }
    }

    public void Start()
    {
        // Lines are trimmed and blank ones skipped, so "Missions.Next" indexes only lines with
        // text.
        TextAsset lData = Resources.Load("Missions", typeof(TextAsset)) as TextAsset;
        foreach (string lLine in lData.text.Split('\n'))
        {
            if (lLine.Trim().Length > 0)
            {
                m_Lines.Add(lLine.Trim());
            }
        }
        // GameController.Instance must already exist when Start runs.
        GameController.Instance.OnWillBeginState += OnWillBeginState;
    }

    void OnWillBeginState(GameController.State lOldState, GameController.State lNewState)
    {
        if (lNewState == GameController.State.Result)
        {
            CheckRun(HUDEndlessPage.Instance.Score, HUDEndlessPage.Instance.Coins, UI.Instance.m_Distance);
        }
    }

    void CheckRun(float lScore, float lCoins, float lDistance)
    {
        List<Mission> lActive = GetActiveMissions();
        for (int i = 0; i < lActive.Count; i++)
        {
            Mission lMission = lActive[i];
            // Any stat other than Score or Coins counts distance.
            float lValue = lMission.m_Stat == Mission.EStat.Score ? lScore : lMission.m_Stat == Mission.EStat.Coins ? lCoins : lDistance;
            // With a counter of 300 and a run value of 500, a single-run mission becomes 500 and
            // an added-up mission becomes 800.
            lMission.m_Counter = lMission.m_SingleRun ? Mathf.Max(lMission.m_Counter, lValue) : lMission.m_Counter + lValue;
            // The target scales with the current level, so gaining a level between runs raises the
            // bar for missions still in progress.
            if (lMission.m_Counter >= lMission.GetScaledTarget())
            {
                m_CompletedLastRun.Add(lMission);
                // The finished mission's counter is stored as zero, so if it comes round again it
                // starts fresh.
                User.Instance.SetSettingCloud("Missions.Counter." + lMission.m_Name, 0.0f);
                // The replacement takes the same slot, and the loop moves on, so it is not checked
                // against this run.
                lActive[i] = NextMission();
            }
            else
            {
                User.Instance.SetSettingCloud("Missions.Counter." + lMission.m_Name, lMission.m_Counter);
            }
        }
        SaveActiveMissions(lActive);
    }

    /// <summary>
    /// Missions are handed out in file order, starting over after the last one.
    /// </summary>
    Mission NextMission()
    {
        int lNext;
        User.Instance.GetSetting("Missions.Next", out lNext);
        User.Instance.SetSettingCloud("Missions.Next", lNext + 1);
        // "Missions.Next" grows without limit and the modulo wraps it. With 7 lines and a stored
        // 9, line index 2 is handed out. m_Lines must not be empty.
        return new Mission(m_Lines[lNext % m_Lines.Count]);
    }

    List<Mission> GetActiveMissions()
    {
        List<Mission> lActive = new List<Mission>();
        string lNames;
        if (User.Instance.GetSetting("Missions.Active", out lNames))
        {
            foreach (string lName in lNames.Split(','))
            {
                // Matching on the name plus "|" stops "Run" from matching "Run2". A saved name no
                // longer in the file is dropped, and the loop below refills its slot.
                string lLine = m_Lines.Find(lCandidate => lCandidate.StartsWith(lName + "|"));
                if (lLine != null)
                {
                    Mission lMission = new Mission(lLine);
                    User.Instance.GetSetting("Missions.Counter." + lName, out lMission.m_Counter);
                    lActive.Add(lMission);
                }
            }
        }
        // This also fills all three slots the first time, when no "Missions.Active" is stored.
        while (lActive.Count < kActiveCount)
        {
            lActive.Add(NextMission());
        }
        return lActive;
    }

    void SaveActiveMissions(List<Mission> lActive)
    {
        User.Instance.SetSettingCloud("Missions.Active", string.Join(",", lActive.ConvertAll(lMission => lMission.m_Name).ToArray()));
    }

    public List<Mission> GetCompletedLastRun()
    {
        // A copy is returned, so callers cannot change the session list.
        return new List<Mission>(m_CompletedLastRun);
    }

    public void IncreaseMissionScore(int lAmount)
    {
        User.Instance.IncrementSettingCloud("Missions.Score", lAmount);
    }

    public void AwardBonus(Mission lMission)
    {
        // Only rare missions with a positive gem bonus add to "Currency_Gems".
        if (lMission.m_MissionType == Mission.EMissionType.Rare && lMission.m_GemBonus > 0)
        {
            User.Instance.IncrementSettingCloud("Currency_Gems", lMission.m_GemBonus);
        }
    }

    public void PostGameComplete(Mission lMission)
    {
        Dictionary<string, string> lParameters = new Dictionary<string, string>();
        lParameters.Add("Mission", lMission.m_Name);
        MetricsManager.LogEventWithParameters("MissionComplete", lParameters);
    }

    public void ClearSessionList()
    {
        m_CompletedLastRun.Clear();
    }

    /// <summary>
    /// Single-run missions start the next run from zero.
    /// </summary>
    public void ResetSessionProgress()
    {
        // Loading the active missions may draw new ones to fill three slots, which is why the list
        // is saved again below.
        List<Mission> lActive = GetActiveMissions();
        for (int i = 0; i < lActive.Count; i++)
        {
            if (lActive[i].m_SingleRun)
            {
                User.Instance.SetSettingCloud("Missions.Counter." + lActive[i].m_Name, 0.0f);
            }
        }
        SaveActiveMissions(lActive);
    }
}
