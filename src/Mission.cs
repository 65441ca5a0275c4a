using System;
using UnityEngine;

/// <summary>
/// One goal, built from a line of Resources/Missions.txt:
/// name|type|counted stat|single run|target|points|gem bonus|sprite|text with {0} for the target.
/// A single-run mission keeps the best value of the current run; the others add every run up.
/// </summary>
public class Mission
{
    public enum EMissionType
    {
        Rare,
        Normal
    }

    public enum EStat
    {
        Score,
        Coins,
        Distance
    }

    public string m_Name;
    public EMissionType m_MissionType;
    public EStat m_Stat;
    public bool m_SingleRun;
    public int m_Target;
    public int m_Points;
    public int m_GemBonus;
    public string m_Sprite;
    public string m_Text;

    internal float m_Counter;

    public Mission(string lLine)
    {
        string[] lParts = lLine.Split('|');
        m_Name = lParts[0];
        m_MissionType = (EMissionType)Enum.Parse(typeof(EMissionType), lParts[1]);
        m_Stat = (EStat)Enum.Parse(typeof(EStat), lParts[2]);
        m_SingleRun = bool.Parse(lParts[3]);
        m_Target = int.Parse(lParts[4]);
        m_Points = int.Parse(lParts[5]);
        m_GemBonus = int.Parse(lParts[6]);
        m_Sprite = lParts[7];
        m_Text = lParts[8];
    }

    public float CurrentCounter { get { return m_Counter; } }

    public int GetPoints()
    {
        return m_Points;
    }

    public string GetMissionText()
    {
        return string.Format(m_Text, GetScaledTarget());
    }

    /// <summary>
    /// Targets grow by a quarter per mission level: 1000 at level 2 is 1500.
    /// </summary>
    public int GetScaledTarget()
    {
        return Mathf.RoundToInt(m_Target * (1.0f + 0.25f * MissionManager.Instance.CurrentLevel));
    }

    public string GetSpriteName()
    {
        return m_Sprite;
    }
}
