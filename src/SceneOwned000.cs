/*
 * In Awake, loads two textures from localized paths into the backboard's shared material as
 * _MainTex and _NextTex, sets _Scale to 1 and activates the backboard. It does nothing when no
 * backboard is assigned.
 */
using UnityEngine;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Misc;

public class SceneOwned000 : MonoBehaviour
{
    public string m_mainTexture = "scene/0_a";
    public string m_nextTexture = "scene/0_b";
    public MeshRenderer m_renderBackBoard;

    void Awake()
    {
        if (null == m_renderBackBoard)
            return;

        string locPath = DMResourceInterface.GetLocalizePath(m_mainTexture);
        // The material is shared, so every renderer that uses it sees these textures.
        m_renderBackBoard.sharedMaterial.SetTexture( "_MainTex", 
            DMResourceInterface.CreateResource(locPath) as Texture );

        locPath = DMResourceInterface.GetLocalizePath(m_nextTexture);
        m_renderBackBoard.sharedMaterial.SetTexture( "_NextTex", 
            DMResourceInterface.CreateResource(locPath) as Texture );

        m_renderBackBoard.sharedMaterial.SetFloat("_Scale", 1.0f);
        m_renderBackBoard.gameObject.SetActive(true);
    }
}
