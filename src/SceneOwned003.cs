/*
 * Runs a chase through m_EffectLight at one second per light. The current light fades in with one
 * material while the previous light fades out with a second material, and every other light is
 * hidden. Start builds both materials from the first light and hides all the lights. Update
 * advances the timer and reassigns visibility and materials each frame.
 */
using UnityEngine;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Misc;

public class SceneOwned003 : MonoBehaviour
{
    public MeshRenderer[] m_EffectLight;
    private float m_fTimeCounter;
    private Material m_matActive0;
    private Material m_matActive1;

    void Awake()
    {
        m_fTimeCounter = 0.0f;
    }
    void Start()
    {
        if (null == m_EffectLight || 0 == m_EffectLight.Length)
            return;

        m_matActive0 = new Material(Shader.Find("ZaldaDor/Alpha/NoLightColor(One Texture)"));
        m_matActive1 = new Material(Shader.Find("ZaldaDor/Alpha/NoLightColor(One Texture)"));

        // The first light's texture and colour seed both materials.
        Texture texMain = m_EffectLight[0].sharedMaterial.mainTexture;
        Color colDef = m_EffectLight[0].sharedMaterial.GetColor("_Color");
        m_matActive0.mainTexture = texMain;
        m_matActive1.mainTexture = texMain;
        m_matActive0.SetColor("_Color", colDef);
        m_matActive1.SetColor("_Color", colDef);
        m_matActive0.SetFloat("_Scale", 1.5f);
        m_matActive1.SetFloat("_Scale", 1.5f);

        for (int i = 0; i < m_EffectLight.Length; i++)
        {
            // All lights start hidden, and Update turns on the current one and the previous one.
            m_EffectLight[i].gameObject.SetActive(false);
        }
    }
    void Update()
    {
        if (null == m_EffectLight || 0 == m_EffectLight.Length)
            return;

        m_fTimeCounter += Time.deltaTime;

        float fSingleDuration = 1.0f;
        float fAllDuration = fSingleDuration * m_EffectLight.Length;
        // The timer wraps at the full chase length, for example 4 s for four lights.
        m_fTimeCounter %= fAllDuration;
        float fAllStep = m_fTimeCounter / fAllDuration;
        float fIdxCur = fAllStep * m_EffectLight.Length;
        int nIdxCur = Mathf.FloorToInt(fIdxCur);
        // The previous index wraps, so current 0 with four lights gives 3. With one light,
        // previous equals current and only the first branch below applies.
        int nIdxPrev = (nIdxCur + m_EffectLight.Length - 1) % m_EffectLight.Length;
        // Example: a counter of 2.25 with four lights gives nIdxCur 2, nIdxPrev 1 and a fraction
        // of 0.25, so the alphas are 0.375 (incoming) and 1.125 (outgoing).
        fIdxCur -= nIdxCur;

        // Both alphas range from 0 to 1.5 and always add up to 1.5.
        m_matActive0.SetFloat("_Alpha", fIdxCur * 1.5f);
        m_matActive1.SetFloat("_Alpha", (1.0f - fIdxCur) * 1.5f);

        for (int i = 0; i < m_EffectLight.Length; i++)
        {
            if (nIdxCur == i)
            {
                m_EffectLight[i].gameObject.SetActive(true);
                m_EffectLight[i].sharedMaterial = null;
                m_EffectLight[i].material = m_matActive0;
            }
            else if ( nIdxPrev == i )
            {
                m_EffectLight[i].gameObject.SetActive(true);
                m_EffectLight[i].sharedMaterial = null;
                m_EffectLight[i].material = m_matActive1;
            }
            else
            {
                m_EffectLight[i].gameObject.SetActive(false);
            }
        }
    }
}
