using System;
using UnityEngine;

/// <summary>
/// Number label that can count up from one value to another over a set time.
/// </summary>
public class BlurCounter : MonoBehaviour
{
    [SerializeField]
    UILabel m_Label = null;

    int m_From;
    int m_To;
    float m_Duration;
    float m_Time;
    bool m_Counting = false;
    Action m_OnComplete;

    public void ShowValue(int lValue)
    {
        m_Counting = false;
        m_To = lValue;
        m_Label.text = lValue.ToString();
    }

    public void CountUp(int lFrom, int lTo, float lDuration, Action lOnComplete = null)
    {
        m_From = lFrom;
        m_To = lTo;
        m_Duration = lDuration;
        m_Time = 0f;
        m_OnComplete = lOnComplete;
        m_Counting = true;
        m_Label.text = lFrom.ToString();
    }

    /// <summary>
    /// Jumps to the final value without calling the completion callback.
    /// </summary>
    public void CompleteCountInstant()
    {
        m_Counting = false;
        m_Label.text = m_To.ToString();
    }

    void Update()
    {
        if (!m_Counting)
        {
            return;
        }

        m_Time += Time.deltaTime;
        if (m_Time < m_Duration)
        {
            m_Label.text = ((int)Mathf.Lerp(m_From, m_To, m_Time / m_Duration)).ToString();
            return;
        }

        CompleteCountInstant();
        if (m_OnComplete != null)
        {
            Action lOnComplete = m_OnComplete;
            m_OnComplete = null;
            lOnComplete();
        }
    }
}
