/*
 * Swaps in a texture loaded from the localized form of m_ResourcePath, on Awake and whenever
 * ChangePath runs. In renderer mode it builds a new material around the texture and destroys the
 * one built last time. Otherwise it makes sure the target has a UITexture, replacing a UISprite
 * while keeping its pivot, then assigns the texture.
 */
using UnityEngine;
using ZaldaDor.Framework;

public class resLocalization : MonoBehaviour {
    public bool m_IsRenderer;
    public Transform m_Target;
    public string m_ResourcePath;
    private Material m_matLocalized;

    /// <summary>
    /// The new path is applied at once. An empty path changes nothing.
    /// </summary>
    public void ChangePath(string path)
    {
        m_ResourcePath = path;
        Proc();
    }

    void Awake () {
        Proc();
    }

    void Proc()
    {
        if (string.IsNullOrEmpty(m_ResourcePath))
            return;
        // With no target set, the component's own transform is used.
        if (null == m_Target)
            m_Target = this.transform;

        // The widget conversion runs before loading, so it happens even if the texture fails to
        // load.
        _TryReplaceSpriteWithTexture();
        string texturePath = DMResourceInterface.GetLocalizePath(m_ResourcePath);
        Texture texture = DMResourceInterface.CreateResource(texturePath) as Texture;
        if (null != texture)
        {
            if (m_IsRenderer)
            {
                Renderer curRender = m_Target.GetComponent<Renderer>();
                if (null != curRender)
                {
                    // Each call makes a new material with the current shader, or
                    // "Unlit/Transparent Colored" when there is none, and destroys the one made
                    // by the call before.
                    string shaderName = (null != curRender.sharedMaterial) ? curRender.sharedMaterial.shader.name : "Unlit/Transparent Colored";
                    Material curMat = new Material(Shader.Find(shaderName));
                    curMat.mainTexture = texture;
                    curRender.sharedMaterial = curMat;
                    NGUITools.DestroyImmediate(m_matLocalized);
                    m_matLocalized = curMat;
                }
            }
            else
            {
                UITexture curTex = m_Target.GetComponent<UITexture>();
                if (null != curTex)
                {
                    // The UITexture is disabled while its texture is swapped and enabled again
                    // afterwards.
                    curTex.enabled = false;
                    curTex.mainTexture = texture;
                    curTex.enabled = true;
                }
            }
        }
    }

    void _TryReplaceSpriteWithTexture()
    {
        if (m_IsRenderer)
            return;

        // An existing UITexture is kept, and only its holdScale is cleared.
        UITexture curTex = m_Target.GetComponent<UITexture>();
        UIWidget.Pivot widgetPivot = UIWidget.Pivot.Center;
        if ( null != curTex )
        {
            curTex.holdScale = false;
            return;
        }

        UISprite curSprite = m_Target.GetComponent<UISprite>();
        // The sprite's pivot carries over to the new UITexture, and Center is used when there is
        // no sprite.
        if (null != curSprite)
            widgetPivot = curSprite.pivot;
        GameObject.DestroyImmediate(curSprite);

        curTex = m_Target.gameObject.AddComponent<UITexture>();
        if (null != curTex)
        {
            m_Target.localScale = Vector3.zero;
            curTex.pivot = widgetPivot;
            // The new UITexture uses the same shader as the renderer fallback above.
            curTex.shader = Shader.Find("Unlit/Transparent Colored");
            curTex.holdScale = false;
        }
    }
}
