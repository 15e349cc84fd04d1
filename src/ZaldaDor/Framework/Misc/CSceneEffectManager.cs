/*
 * Keeps one multicast delegate per section kind on a shared instance that is made on first use.
 * Registering appends a handler to its chain, each On call runs the whole chain with the given
 * duration, and Clear sets both chains back to null.
 */
namespace ZaldaDor.Framework.Misc
{
    public delegate void SceneEffectCallback(float fTimeDuration);

    /// <summary>
    /// Holds the section callbacks of the scene objects. The game calls OnDefaultTime or OnShowTime
    /// when a song section starts; Clear drops them all when the level goes.
    /// </summary>
    public class CSceneEffectManager
    {
        private SceneEffectCallback m_defaultTimeCallback;
        private SceneEffectCallback m_showTimeCallback;

        private CSceneEffectManager()
        {
        }
        private static CSceneEffectManager s_instance;
        public static CSceneEffectManager GetInstance()
        {
            if (null == s_instance)
            {
                s_instance = new CSceneEffectManager();
            }
            return s_instance;
        }

        public void RegisterDefaultTimeCallback(SceneEffectCallback cb)
        {
            // The += combines delegates, so the same handler registered twice runs twice per
            // section; only Clear removes handlers.
            m_defaultTimeCallback += cb;
        }

        public void RegisterShowTimeCallback(SceneEffectCallback cb)
        {
            m_showTimeCallback += cb;
        }

        public void OnDefaultTime(float fTimeDuration)
        {
            // With no handler registered the field is null, so the call is skipped.
            if (null != m_defaultTimeCallback)
            {
                m_defaultTimeCallback(fTimeDuration);
            }
        }

        public void OnShowTime(float fTimeDuration)
        {
            if (null != m_showTimeCallback)
            {
                m_showTimeCallback(fTimeDuration);
            }
        }

        public void Clear()
        {
            m_defaultTimeCallback = null;
            m_showTimeCallback = null;
        }
    }
}
