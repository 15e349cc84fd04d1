/*
 * Wraps one Java class reached through AndroidJavaClass in a single instance made on first use,
 * and passes key lookups to its static BelterioGetAny method.
 */
using System;
using UnityEngine;

namespace ZaldaDor.Framework.Plugin
{
    public class CBelterioApiPlugin
    {
        AndroidJavaClass m_java_class_belterio_api = null;
        /// <summary>
        /// The constructor is private, so GetInstance is the only way to get the wrapper.
        /// </summary>
        CBelterioApiPlugin()
        {
            this.m_java_class_belterio_api = new AndroidJavaClass("com.plugin.belterio.BelterioApi");
        }
        static CBelterioApiPlugin s_instance = null;

        public static CBelterioApiPlugin GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new CBelterioApiPlugin();
            }
            return s_instance;
        }

        /// <summary>
        /// A value the Java side holds under key, or defaultVal when it has none.
        /// </summary>
        public string BelterioGetAny(string key, string defaultVal)
        {
            // When the Java class was not made, the caller's default comes back unchanged.
            if (this.m_java_class_belterio_api != null)
            {
                return this.m_java_class_belterio_api.CallStatic<string>("BelterioGetAny", key, defaultVal);
            }
            return defaultVal;
        }
    }
}
