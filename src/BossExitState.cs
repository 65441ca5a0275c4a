using UnityEngine;
using System;

/// <summary>
/// Rejoins the endless track at the end of the boss's outro track, and reports once Hugo has left
/// that track behind (is kOffscreenDistance into the endless track).
/// </summary>
public class BossExitState
{
    public event Action OnBossTrackOffscreen;

    const float kOffscreenDistance = 15f;

    EndlessTrackController m_Controller;
    EndlessTrackNode m_FirstNode;

    public BossExitState(EndlessTrackController lController)
    {
        m_Controller = lController;
    }

    public void PushState(Vector3 lTrackPosition, EndlessThemeDescriptor lTheme)
    {
        m_Controller.ContinueFrom(lTrackPosition.z);
        m_Controller.endlessState.ContinueTheme(lTheme);
        m_Controller.endlessState.AddNextTrack();
        m_FirstNode = m_Controller.LastNode;
    }

    public void Reset()
    {
        m_FirstNode = null;
    }

    public void Update(float lHugoZ)
    {
        if (m_FirstNode != null && lHugoZ > m_FirstNode.StartZ + kOffscreenDistance)
        {
            m_FirstNode = null;
            if (OnBossTrackOffscreen != null)
                OnBossTrackOffscreen();
        }
    }
}
