// Stand-in for NGUI: a sprite holds its atlas sprite name and fill amount.
using UnityEngine;

public class UISprite : UIWidget
{
    public string spriteName;

    [SerializeField]
    private float m_FillAmount = 1f;

    public float fillAmount
    {
        get { return m_FillAmount; }
        set { m_FillAmount = Mathf.Clamp01(value); }
    }
}
