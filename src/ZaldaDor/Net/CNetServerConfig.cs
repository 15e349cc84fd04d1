/*
 * One lazily created settings object, shared through a static field; its constructor is private,
 * so callers reach it only through GetInstance.
 */
namespace ZaldaDor.Net
{
    /// <summary>
    /// The game server settings, held as key/value properties.
    /// </summary>
    public class CNetServerConfig
    {
        public CDataProperty m_prop;

        CNetServerConfig()
        {
            m_prop = new CDataProperty();
        }

        static CNetServerConfig s_instance = null;

        public static CNetServerConfig GetInstance()
        {
            // Built on the first call; every later call returns that same object.
            if (s_instance == null)
            {
                s_instance = new CNetServerConfig();
            }
            return s_instance;
        }
    }
}
