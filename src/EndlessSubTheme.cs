using UnityEngine;
using System;

[Serializable]
public class EndlessSubTheme
{
    public string name;
    public string texturePath;

    /// <summary>
    /// Hands the sub-theme's replacement texture to the shaders, which swap it in for the theme's
    /// default.
    /// </summary>
    public void PresentTextureReplacements()
    {
        Texture2D lTexture = Resources.Load(texturePath) as Texture2D;
        if (lTexture != null)
            Shader.SetGlobalTexture("_SubTheme_" + name, lTexture);
    }
}
