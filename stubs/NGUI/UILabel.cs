// Stand-in for NGUI: a label holds its text.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField]
    private string m_Text = "";

    public string text
    {
        get { return m_Text; }
        set { m_Text = value; }
    }
}
