/*
 * Switches scene visuals between four sections: start, default, show time and end. Each handler
 * sets the RenderSettings ambient colour and shows only that section's solid and effect objects,
 * plus m_SolidAll. m_bEnableSolid gates every object that would be turned on. m_nSectionState
 * remembers the section, so EnableSolid and DisableSolid can re-run its handler after the flag
 * flips. Start applies the default section, then registers the default-time and show-time
 * callbacks with CSceneEffectManager.
 */
using UnityEngine;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Misc;

public class SceneOwnedBase : MonoBehaviour
{
    /// <summary>
    /// The values are ordered so that "state &lt; End" is true for Start, Default and ShowTime.
    /// </summary>
    enum enumSectionState
    {
        enumSectionState_Start = -1,
        enumSectionState_Default = 0,
        enumSectionState_ShowTime = 1,
        enumSectionState_End = 2,
    }
    public Color m_AmbientStart = new Color(0.14f, 0.14f, 0.14f, 1.0f);
    public Color m_AmbientDefault = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    public Color m_AmbientShowTime = new Color(0.1f, 0.1f, 0.1f, 1.0f);
    public Color m_AmbientEnd = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    public GameObject m_SolidAll;
    public GameObject m_SolidDefault;
    public GameObject m_SolidShowTime;
    public GameObject m_SolidEnd;
    public GameObject m_SolidStart;
    public GameObject m_EffectDefault;
    public GameObject m_EffectShowTime;
    public GameObject m_EffectEnd;

    /// <summary>
    /// The state is held as an int and compared against enum casts.
    /// </summary>
    private int m_nSectionState;
    private bool m_bEnableSolid;

    void Awake()
    {
        m_nSectionState = (int)enumSectionState.enumSectionState_Default;
        m_bEnableSolid = true;
    }
	void Start() 
    {
        // Applying the default visuals before registering means the scene matches the default
        // section before any callback arrives.
        OnDefaultEffect(0.0f);

        CSceneEffectManager.GetInstance().RegisterDefaultTimeCallback(OnDefaultEffect);
        CSceneEffectManager.GetInstance().RegisterShowTimeCallback(OnShowTime);
	}

    /// <summary>
    /// This does nothing if solids are already on. Otherwise it re-applies the current section's
    /// handler so its objects reappear. A state outside the first three cases falls to the end
    /// handler.
    /// </summary>
    public void EnableSolid()
    {
        if ( m_bEnableSolid )
            return;

        m_bEnableSolid = true;
        if (m_nSectionState == (int)enumSectionState.enumSectionState_Default)
        {
            OnDefaultEffect(0.0f);
        }
        else if (m_nSectionState == (int)enumSectionState.enumSectionState_Start)
        {
            OnSceneStart();
        }
        else if (m_nSectionState == (int)enumSectionState.enumSectionState_ShowTime)
        {
            OnShowTime(0.0f);
        }
        else
        {
            OnSceneDanceEnded();
        }
    }
    /// <summary>
    /// This mirrors EnableSolid. The re-run handler still sets the ambient colour but turns off
    /// m_SolidAll, the section solid and the section effect.
    /// </summary>
    public void DisableSolid()
    {
        if (!m_bEnableSolid)
            return;

        m_bEnableSolid = false;
        if (m_nSectionState == (int)enumSectionState.enumSectionState_Default)
        {
            OnDefaultEffect(0.0f);
        }
        else if (m_nSectionState == (int)enumSectionState.enumSectionState_Start)
        {
            OnSceneStart();
        }
        else if (m_nSectionState == (int)enumSectionState.enumSectionState_ShowTime)
        {
            OnShowTime(0.0f);
        }
        else
        {
            OnSceneDanceEnded();
        }
    }

    void OnShowRoles()
    {
        OnSceneStart();
    }
    /// <summary>
    /// This only restores the default ambient colour and leaves the state and objects unchanged.
    /// </summary>
    void OnEndShowRoles()
    {
        RenderSettings.ambientLight = m_AmbientDefault;
    }

	void OnSceneStart()
	{
        // Unlike the default and show-time handlers, this sets the state unconditionally. It turns
        // on no effect object.
        m_nSectionState = (int)enumSectionState.enumSectionState_Start;
        RenderSettings.ambientLight = m_AmbientStart;
        SafeActive(m_SolidEnd, false);
        SafeActive(m_SolidDefault, false);
        SafeActive(m_SolidShowTime, false);
        SafeActive(m_SolidAll, m_bEnableSolid);
        SafeActive(m_SolidStart, m_bEnableSolid);
        SafeActive( m_EffectDefault, false );
        SafeActive( m_EffectShowTime, false );
        SafeActive( m_EffectEnd, false );
     }
	void OnSceneDanceEnded()
	{
        m_nSectionState = (int)enumSectionState.enumSectionState_End;
        RenderSettings.ambientLight = m_AmbientEnd;
        SafeActive(m_SolidStart, false);
        SafeActive(m_SolidDefault, false);
        SafeActive(m_SolidShowTime, false);
        SafeActive(m_SolidAll, m_bEnableSolid);
        SafeActive(m_SolidEnd, m_bEnableSolid);
        SafeActive( m_EffectDefault, false );
        SafeActive( m_EffectShowTime, false );
        SafeActive( m_EffectEnd, m_bEnableSolid );
    }
	void OnDefaultEffect(float fTimeDuration)
	{
        // The guard keeps End sticky. After OnSceneDanceEnded, a default-time callback still swaps
        // the visuals, but the state stays End, so EnableSolid and DisableSolid re-apply the end
        // visuals.
        if (m_nSectionState < (int)enumSectionState.enumSectionState_End)
            m_nSectionState = (int)enumSectionState.enumSectionState_Default;

        RenderSettings.ambientLight = m_AmbientDefault;
        SafeActive(m_SolidStart, false);
        SafeActive(m_SolidShowTime, false);
        SafeActive(m_SolidEnd, false);
        SafeActive(m_SolidAll, m_bEnableSolid);
        SafeActive(m_SolidDefault, m_bEnableSolid);
        SafeActive( m_EffectShowTime, false );
        SafeActive( m_EffectEnd, false );
        SafeActive( m_EffectDefault, m_bEnableSolid );
    }
	void OnShowTime(float fTimeDuration)
	{
        if (m_nSectionState < (int)enumSectionState.enumSectionState_End)
            m_nSectionState = (int)enumSectionState.enumSectionState_ShowTime;

        RenderSettings.ambientLight = m_AmbientShowTime;
        SafeActive(m_SolidStart, false);
        SafeActive(m_SolidDefault, false);
        SafeActive(m_SolidEnd, false);
        SafeActive(m_SolidAll, m_bEnableSolid);
        SafeActive(m_SolidShowTime, m_bEnableSolid);
        SafeActive( m_EffectDefault, false );
        SafeActive( m_EffectEnd, false );
        SafeActive( m_EffectShowTime, m_bEnableSolid );
    }

    /// <summary>
    /// Null objects are skipped, and SetActive is called only when activeSelf actually differs.
    /// </summary>
    void SafeActive(GameObject obj, bool bActive)
    {
        if (null != obj && obj.activeSelf != bActive)
            obj.SetActive(bActive);
    }
}
