/*
 * Scrolls a texture on this object's renderer by advancing a UV offset at fSpeedX and fSpeedY per
 * second, kept in [0,1) by subtracting the floor. A MeshRenderer is used when present, otherwise a
 * SkinnedMeshRenderer, and the main texture is set to repeat so the wrapped offset tiles
 * seamlessly.
 */
using UnityEngine;

public class UIAnim : MonoBehaviour {

    public float fSpeedX = 1f;
    public float fSpeedY = 0f;

    /// <summary>
    /// Names the property whose offset is scrolled; the repeat wrap mode is applied only to
    /// mainTexture, whatever property is named here.
    /// </summary>
    public string texName = "_MainTex";

    private float m_fX = 0f;
    private float m_fY = 0f;

    // Use this for initialization
    void Start()
    {
        
    }
    // Update is called once per frame
    void Update()
    {
        m_fX += fSpeedX * Time.deltaTime;
        m_fY += fSpeedY * Time.deltaTime;

        // For example, 1.25 becomes 0.25 and -0.25 becomes 0.75, so the offset stays in [0,1) and
        // does not grow over time.
        m_fX = m_fX - Mathf.Floor(m_fX);
        m_fY = m_fY - Mathf.Floor(m_fY);

        // Reading .material gives this renderer its own material instance, so the scrolling
        // affects only this object.
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (null != meshRenderer && null != meshRenderer.material)
        {
            if (null != meshRenderer.material.mainTexture)
                meshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
            meshRenderer.material.SetTextureOffset(texName, new Vector2(m_fX, m_fY));

            return;
        }

        SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        if (null != skinnedMeshRenderer && null != skinnedMeshRenderer.material)
        {
            if (null != skinnedMeshRenderer.material.mainTexture)
                skinnedMeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
            skinnedMeshRenderer.material.SetTextureOffset(texName, new Vector2(m_fX, m_fY));
        }
    }
}
