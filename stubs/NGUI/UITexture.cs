// Replacement of NGUI's UITexture: a widget that draws one texture with a shader.
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Shader shader;
    /// <summary>
    /// True keeps the transform's scale as set; false lets the texture's size decide it.
    /// </summary>
    public bool holdScale = true;
}
