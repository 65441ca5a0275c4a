// Stand-in for NGUI: a panel holds its draw depth and alpha.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField]
    private int m_Depth;
    [SerializeField]
    private float m_Alpha = 1f;

    public int depth
    {
        get { return m_Depth; }
        set { m_Depth = value; }
    }

    public float alpha
    {
        get { return m_Alpha; }
        set { m_Alpha = Mathf.Clamp01(value); }
    }
}
