using System;
using System.IO;
using UnityEngine;
using ZaldaDor.Framework.IO;

namespace ZaldaDor.Framework
{
    /// <summary>
    /// Holds the module the game's scripts are found in: the built-in code, or the downloaded
    /// dynamic code once it has been loaded.
    /// </summary>
    public class CModuleManager
    {
        static bool s_bEnableUIPkg = false;
        static bool s_bEnableDynamicCode = false;

        IModuleBase m_module;

        CModuleManager()
        {
            m_module = new CModuleNative();
        }

        static CModuleManager s_instance = null;

        public static CModuleManager GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new CModuleManager();
            }
            return s_instance;
        }

        public static void DoEnableUIPkg()
        {
            s_bEnableUIPkg = true;
        }

        public static void DoEnableDynamicCode()
        {
            s_bEnableDynamicCode = true;
        }

        public bool IfUIPkgMode()
        {
            return s_bEnableUIPkg;
        }

        /// <summary>
        /// The folder of downloaded code and resources; made when missing, since callers move and
        /// save files straight into it.
        /// </summary>
        public static string GetBelterioResPath()
        {
            string path = CIOVar.GetUserRootPath() + "/fitfunres";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Loads fitfunres/belterio_dyn.bytes (interpreted on iOS, as an assembly elsewhere) when
        /// dynamic code is on; when it is off, the file is missing or it fails to load, the
        /// built-in code is used.
        /// </summary>
        public void OnInitDynamicDllSrc()
        {
            IModuleBase module = null;
            if (s_bEnableDynamicCode)
            {
                byte[] bytesVal = CReadVar.ReadFileFullPath(GetBelterioResPath() + "/belterio_dyn.bytes");
                if (null != bytesVal)
                {
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        module = new CModuleLSharp();
                    }
                    else
                    {
                        module = new CModuleAssembly();
                    }

                    if (!module.Init(bytesVal))
                    {
                        module = null;
                    }
                }
            }

            m_module = (null != module) ? module : new CModuleNative();
        }

        public Type GetScriptType(string scriptName)
        {
            return m_module.GetScriptType(scriptName);
        }

        public System.Object CallStaticFun(string className, string method)
        {
            return m_module.CallStaticFun(className, method);
        }
    }
}
