using System;
using UnityEngine;

/// <summary>
/// A full-screen widget faded in real time: fading in covers the screen with the colour, fading
/// out uncovers it. The callback runs when the fade ends.
/// </summary>
public class ScreenFade : SingletonMonoBehaviour<ScreenFade>
{
    [SerializeField] UIWidget m_Fader;
    [SerializeField] float m_DefaultDuration = 0.25f;

    float m_From;
    float m_To;
    float m_Delay;
    float m_Duration;
    float m_Time;
    bool m_Fading;
    Action m_Callback;

    /// <summary>
    /// lDelay and lDuration are in seconds; a duration of 0 takes the default.
    /// </summary>
    public void FadeScreen(bool lFadeIn, Color lColour, Action lCallback, float lDelay = 0f, float lDuration = 0f)
    {
        m_From = lFadeIn ? 0f : 1f;
        m_To = lFadeIn ? 1f : 0f;
        m_Fader.color = lColour;
        m_Fader.alpha = m_From;
        m_Delay = lDelay;
        m_Duration = lDuration > 0f ? lDuration : m_DefaultDuration;
        m_Time = 0f;
        m_Callback = lCallback;
        m_Fading = true;
    }

    public void ResetAll()
    {
        m_Fading = false;
        m_Callback = null;
        m_Fader.alpha = 0f;
    }

    void Update()
    {
        if (!m_Fading)
        {
            return;
        }
        m_Time += Time.unscaledDeltaTime;
        float lProgress = Mathf.Clamp01((m_Time - m_Delay) / m_Duration);
        m_Fader.alpha = Mathf.Lerp(m_From, m_To, lProgress);
        if (lProgress >= 1f)
        {
            m_Fading = false;
            Action lCallback = m_Callback;
            m_Callback = null;
            if (lCallback != null)
            {
                lCallback();
            }
        }
    }
}
