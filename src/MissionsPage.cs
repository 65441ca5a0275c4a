using UnityEngine;

/// <summary>
/// Shows the player's mission level.
/// </summary>
public class MissionsPage : MonoBehaviour
{
    [SerializeField]
    UILabel m_LevelLabel = null;
    [SerializeField]
    GameObject m_LevelUpEffect = null;

    int m_ShownLevel = -1;

    /// <summary>
    /// Re-reads the level. With lPlayLevelUp a rise since the last refresh replays the level-up effect.
    /// </summary>
    public void RefreshLevel(bool lPlayLevelUp)
    {
        int lLevel = MissionManager.Instance.CurrentLevel;
        if (lPlayLevelUp && m_ShownLevel >= 0 && lLevel > m_ShownLevel && m_LevelUpEffect != null)
        {
            m_LevelUpEffect.SetActive(false);
            m_LevelUpEffect.SetActive(true);
        }
        m_ShownLevel = lLevel;
        m_LevelLabel.text = lLevel.ToString();
    }
}
