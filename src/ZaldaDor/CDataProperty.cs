using System.Collections.Generic;

namespace ZaldaDor
{
    /// <summary>
    /// String properties by key; adding a key that is there replaces its value.
    /// </summary>
    public class CDataProperty
    {
        Dictionary<string, string> m_values;

        public CDataProperty()
        {
            m_values = new Dictionary<string, string>();
        }

        public void Add(string key, string val)
        {
            m_values[key] = val;
        }
    }
}
