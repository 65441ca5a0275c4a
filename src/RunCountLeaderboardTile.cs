using System.Collections.Generic;
using FuzzNetClient.Leaderboards.Standard;
using UnityEngine;

/// <summary>
/// Leaderboard row that also shows the friend's runs waiting to be collected, with collect and
/// poke buttons.
/// </summary>
public class RunCountLeaderboardTile : LeaderboardTile
{
    [Header("-Run Count-")]
    public UILabel m_RunCountLabel;
    public UIButton m_CollectButton;
    public UIButton m_PokeButton;

    private EventDelegate m_OnCollect;

    /// <summary>
    /// The colours are the row's own (the caller picks the "me" colours for the player's row). A
    /// null delegate hides its button.
    /// </summary>
    public void Init(LeaderboardEntry lEntry, int lRunCount, int lRank, Color lBgColour, Color lFgColour, EventDelegate lOnCollect, EventDelegate lOnPoke, MonoBehaviour lCoroutineOwner)
    {
        base.Init(lEntry, lRank.ToString(), lBgColour, lFgColour, lBgColour, lFgColour, lCoroutineOwner);

        m_OnCollect = lOnCollect;
        if (m_CollectButton != null)
        {
            m_CollectButton.onClick = new List<EventDelegate> { lOnCollect };
        }
        if (m_PokeButton != null)
        {
            m_PokeButton.onClick = new List<EventDelegate> { lOnPoke };
            m_PokeButton.gameObject.SetActive(lOnPoke != null);
        }
        RefreshUI(lRunCount);
    }

    public void RefreshUI(int lRunCount)
    {
        if (m_RunCountLabel != null)
        {
            m_RunCountLabel.text = lRunCount.ToString();
        }
        if (m_CollectButton != null)
        {
            m_CollectButton.gameObject.SetActive(m_OnCollect != null && lRunCount > 0);
        }
    }
}
