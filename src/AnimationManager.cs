using UnityEngine;

/// <summary>
/// Keeps track of which animation a character plays. A queued animation takes over once the current
/// one has run for m_AnimationLength seconds.
/// </summary>
public class AnimationManager : MonoBehaviour
{
    public float m_AnimationLength = 1.0f;

    string m_Current = string.Empty;
    string m_Queued;
    float m_StartTime;

    public void PreLoadAnimation()
    {
        // Clips are engine assets; there is nothing to warm up without a renderer.
    }

    public void PlayAnimation(string lAnimationName, bool lQueue)
    {
        if (lQueue && !string.IsNullOrEmpty(m_Current))
        {
            m_Queued = lAnimationName;
            return;
        }
        m_Current = lAnimationName;
        m_Queued = null;
        m_StartTime = Time.time;
    }

    public void PlayAnimationQueued(string lAnimationName)
    {
        PlayAnimation(lAnimationName, true);
    }

    public bool IsPlaying(string lAnimationName)
    {
        return m_Current == lAnimationName;
    }

    void Update()
    {
        if (m_Queued != null && Time.time - m_StartTime >= m_AnimationLength)
        {
            PlayAnimation(m_Queued, false);
        }
    }
}
