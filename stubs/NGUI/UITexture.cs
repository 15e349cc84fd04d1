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

    /// <summary>
    /// A widget's scale is its size in pixels: without holdScale, it takes the texture's size.
    /// </summary>
    void OnEnable()
    {
        if (!holdScale && mainTexture != null)
        {
            transform.localScale = new Vector3(mainTexture.width, mainTexture.height, 1f);
        }
    }
}
