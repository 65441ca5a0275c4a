// Stand-in for NGUI: a texture widget holds its texture.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField]
    private Texture m_Texture;

    public Texture mainTexture
    {
        get { return m_Texture; }
        set { m_Texture = value; }
    }
}
