using UnityEngine;

/// <summary>
/// Progress bar drawn as a filled sprite. The value runs from 0 (empty) to 1 (full).
/// </summary>
public class ClippedProgressBar : MonoBehaviour
{
    [SerializeField]
    UISprite m_Fill = null;

    float m_Value;
    float m_Target;
    float m_Speed;

    public float value
    {
        get { return m_Value; }
        set
        {
            m_Value = value;
            m_Target = value;
            _Apply();
        }
    }

    /// <summary>
    /// Moves the bar to lValue over lDuration seconds; 0 sets it at once.
    /// </summary>
    public void SetValue(float lValue, float lDuration)
    {
        if (lDuration <= 0f)
        {
            value = lValue;
            return;
        }
        m_Target = lValue;
        m_Speed = Mathf.Abs(lValue - m_Value) / lDuration;
    }

    public void SetDepth(int lDepth)
    {
        UIPanel lPanel = GetComponent<UIPanel>();
        if (lPanel != null)
        {
            lPanel.depth = lDepth;
        }
    }

    void Update()
    {
        if (m_Value == m_Target)
        {
            return;
        }
        float lStep = m_Speed * Time.deltaTime;
        m_Value = (Mathf.Abs(m_Target - m_Value) <= lStep) ? m_Target : m_Value + (m_Target > m_Value ? lStep : -lStep);
        _Apply();
    }

    void _Apply()
    {
        if (m_Fill != null)
        {
            m_Fill.fillAmount = Mathf.Clamp01(m_Value);
        }
    }
}
