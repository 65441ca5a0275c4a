using UnityEngine;

/// <summary>
/// Scrolling content of a list: moves itself so that a row sits at the view's centre.
/// </summary>
public class FFGrid : MonoBehaviour
{
    Vector3 m_StartPosition;

    void Awake()
    {
        m_StartPosition = transform.localPosition;
    }

    /// <summary>
    /// Scrolls back to the top of the list.
    /// </summary>
    public void ResetPosition()
    {
        transform.localPosition = m_StartPosition;
    }

    public void CenterOnChild(string lChildName)
    {
        Transform lChild = transform.FindChild(lChildName);
        if (lChild != null)
        {
            transform.localPosition = m_StartPosition - lChild.localPosition;
        }
    }
}
