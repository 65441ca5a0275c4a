using UnityEngine;

/// <summary>
/// Progress shown as a row of segments (the child widgets), lit one at a time.
/// </summary>
public class VariableSegmentedProgress : MonoBehaviour
{
    [SerializeField]
    float m_FadeTime = 0.25f;

    UIWidget m_Fading;

    /// <summary>
    /// Fades in the first segment that is not lit yet. When all are lit (a level is full) they go
    /// dark and the first one starts again.
    /// </summary>
    public void FadeNextSegment()
    {
        if (m_Fading != null)
        {
            m_Fading.alpha = 1f;
            m_Fading = null;
        }

        m_Fading = _FirstUnlit();
        if (m_Fading == null)
        {
            for (int i = 0; i < transform.childCount; ++i)
            {
                UIWidget lSegment = transform.GetChild(i).GetComponent<UIWidget>();
                if (lSegment != null)
                {
                    lSegment.alpha = 0f;
                }
            }
            m_Fading = _FirstUnlit();
        }
    }

    UIWidget _FirstUnlit()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            UIWidget lSegment = transform.GetChild(i).GetComponent<UIWidget>();
            if (lSegment != null && lSegment.alpha < 1f)
            {
                return lSegment;
            }
        }
        return null;
    }

    void Update()
    {
        if (m_Fading == null)
        {
            return;
        }
        m_Fading.alpha = Mathf.Clamp01(m_Fading.alpha + Time.deltaTime / m_FadeTime);
        if (m_Fading.alpha >= 1f)
        {
            m_Fading = null;
        }
    }
}
