// Stand-in for NGUI: base of the widgets; holds the colour and alpha it would draw with.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField]
    private Color m_Color = Color.white;

    public Color color
    {
        get { return m_Color; }
        set { m_Color = value; }
    }

    public float alpha
    {
        get { return m_Color.a; }
        set
        {
            Color lColor = m_Color;
            lColor.a = value;
            m_Color = lColor;
        }
    }
}
