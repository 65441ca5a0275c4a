// Stand-in for NGUI: base of the tweens; moves a value from its start to its end over duration after delay.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float m_Elapsed;

    // Factor 0 is the start value, 1 the end value.
    protected abstract void OnUpdate(float factor, bool isFinished);

    protected void Update()
    {
        // Real time, as NGUI's default: tweens run on while the game is paused.
        m_Elapsed += Time.unscaledDeltaTime;
        if (m_Elapsed < delay)
        {
            return;
        }
        float lFactor = (duration > 0f) ? Mathf.Clamp01((m_Elapsed - delay) / duration) : 1f;
        bool lFinished = lFactor >= 1f;
        OnUpdate(lFactor, lFinished);
        if (lFinished)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    public void ResetToBeginning()
    {
        m_Elapsed = 0f;
        OnUpdate(0f, false);
    }

    public void PlayForward()
    {
        enabled = true;
    }
}
