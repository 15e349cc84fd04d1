/*
 * Wraps one Java class reached through AndroidJavaClass in a single instance made on first use,
 * and passes the app version query and the app restart to its static methods.
 */
using System;
using UnityEngine;

namespace ZaldaDor.Framework.Plugin
{
    public class CSystemToolPlugin
    {
        AndroidJavaClass m_java_class_system_tool = null;
        /// <summary>
        /// The constructor is private, so GetInstance is the only way to get the wrapper.
        /// </summary>
        CSystemToolPlugin()
        {
            this.m_java_class_system_tool = new AndroidJavaClass("com.plugin.systemtool.SystemTool");
        }
        static CSystemToolPlugin s_instance = null;

        public static CSystemToolPlugin GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new CSystemToolPlugin();
            }
            return s_instance;
        }

        public string GetAppVersion()
        {
            if (this.m_java_class_system_tool != null)
            {
                return this.m_java_class_system_tool.CallStatic<string>("GetAppVersion");
            }
            // Without the Java class, the version is an empty string.
            return string.Empty;
        }

        public void RestartApp()
        {
            if (this.m_java_class_system_tool != null)
            {
                // Without the Java class, the restart does nothing.
                this.m_java_class_system_tool.CallStatic("RestartApp");
            }
        }
    }
}
