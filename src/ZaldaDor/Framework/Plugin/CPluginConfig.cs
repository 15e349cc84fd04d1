/*
 * Reads string settings from an Android Java config class through a shared instance by passing the
 * key and default to its static getConfig call. Integer settings go through the same call as text
 * and are parsed afterwards.
 */
using System;
using UnityEngine;

namespace ZaldaDor.Framework.Plugin
{
    public class CPluginConfig
    {
        AndroidJavaClass m_java_class_plugin_config = null;
        CPluginConfig()
        {
            this.m_java_class_plugin_config = new AndroidJavaClass("com.plugin.config.PluginConfig");
        }
		static CPluginConfig s_instance = null;
		
		public static CPluginConfig getInstance()
		{
			if(s_instance == null)
			{
				s_instance = new CPluginConfig();
			}
			return s_instance;
		}
		
		public string GetConfigString(string key, string defaultVal)
		{
			if(this.m_java_class_plugin_config != null)
			{
                return this.m_java_class_plugin_config.CallStatic<string>("getConfig", key, defaultVal);
			}
            return defaultVal;
		}
		
		public int GetConfigInt(string key, int defaultVal)
		{
            // The default travels as text: a reply of "12" gives 12, "abc" or "99999999999" throws
            // and defaultVal comes back, and a null reply converts to 0.
            string str_val = GetConfigString(key, defaultVal.ToString());
            try
            {
                return System.Convert.ToInt32(str_val);
            }
            catch
            {
                return defaultVal;
            }
		}
    }
}
