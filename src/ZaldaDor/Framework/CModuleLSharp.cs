/*
 * Supplies two IModuleBase back ends that load code from a byte array and let callers create
 * objects and call methods by class and method name. CModuleAssembly loads the bytes as a regular
 * assembly and works through .NET reflection. CModuleLSharp loads them into a CLRSharp interpreter
 * environment and runs methods through a ThreadContext. In both, Init must succeed before types
 * from the loaded module can be found, though GetScriptType tries Type.GetType first, so types the
 * runtime already knows resolve even without it. Lookups that fail return null, some after logging
 * an error.
 */
using UnityEngine;
using System;
using System.Reflection;
using CLRSharp;
using Mono.Cecil.Pdb;
using System.IO;
using Object = System.Object;

namespace ZaldaDor.Framework
{
    public class CModuleAssembly : IModuleBase
    {
        /// <summary>
        /// Null until Init loads an assembly, and set back to null if loading fails.
        /// </summary>
        Assembly m_moduleIns;

        public CModuleAssembly()
        {
            m_moduleIns = null;
        }

        public bool Init(byte[] bytesVal)
        {
            m_moduleIns = null; 
            try 
            {
                // Any exception from loading the raw bytes is caught and logged, and the return
                // value tells the caller whether the assembly is usable.
                m_moduleIns = Assembly.Load (bytesVal);
            } catch (System.Exception e) 
            {
                m_moduleIns = null;
                Debug.LogError ("[Error OnInitDynamicDllSrc] : " + e.Message);
            }

            return m_moduleIns != null;
        }

        public System.Object CreateInstance(string scriptName)
        {
            System.Type t = GetScriptType (scriptName);
            if (t == null)
                return null;

            // Creation goes through the assembly that owns the resolved type, whether that is the
            // loaded module or one Type.GetType found. It uses that type's public parameterless
            // constructor.
            return t.Assembly.CreateInstance (scriptName);
        }

        public System.Type GetScriptType(string scriptName)
        {
            // Type.GetType with a plain name only searches the calling assembly and mscorlib, so
            // names defined in the loaded assembly fall through to m_moduleIns.
            System.Type t = Type.GetType (scriptName);
            if (t != null)
                return t;

            if (m_moduleIns != null)
                return m_moduleIns.GetType (scriptName);

            return null;
        }

        public System.Object CallStaticFun(string className, string method)
	    {
            // A null argument array means the target method takes no parameters.
            return CallStaticFunEx (className, method, null);
        }
		
		public System.Object CallStaticFun(string className, string method, System.Object param)
	    {
            return CallStaticFunEx(className, method, new Object[] {param});
        }
        
        public System.Object CallStaticFun(string className, string method, System.Object param1, System.Object param2)
	    {
            return CallStaticFunEx(className, method, new Object[] {param1, param2});
        }
		
		public System.Object CallStaticFunEx(string className, string method, System.Object[] paramArray)
	    {
            System.Type t = GetScriptType(className);
            if (t == null)
            {
                return null;
            }

            // GetMethod looks the method up by name alone among public members. An overloaded name
            // therefore throws AmbiguousMatchException instead of picking one, and the argument
            // array must match the single signature found.
            MethodInfo minfo = t.GetMethod(method);
            if (minfo != null)
            {
                // A null target makes Invoke call the method as static.
                return minfo.Invoke(null, paramArray);
            }

            Debug.LogError("[Error] : CallStaticFunEx : " + className + "." + method);
            return null;
        }

        public System.Object CallInstFun(System.Object inst, string className, string method)
	    {
            return CallInstFunEx(inst, className, method, null);
        }
		
		public System.Object CallInstFun(System.Object inst, string className, string method, System.Object param)
	    {
            return CallInstFunEx(inst, className, method, new Object[] { param });
        }
        public System.Object CallInstFun(System.Object inst, string className, string method, System.Object param1, System.Object param2)
	    {
            return CallInstFunEx(inst, className, method, new Object[] { param1, param2 });
        }
		public System.Object CallInstFunEx(System.Object inst, string className, string method, System.Object[] paramArray)
	    {
             System.Type t = GetScriptType(className);
            if (t == null)
            {
                return null;
            }

            MethodInfo minfo = t.GetMethod(method);
            if (minfo != null)
            {
                // inst is the receiver and must be an instance of t or a derived type, or Invoke
                // rejects it.
                return minfo.Invoke(inst, paramArray);
            }

            Debug.LogError("[Error] : CallInstFunEx : " + className + "." + method);
            return null;
        }
    }

    public class CModuleLSharp : IModuleBase
    {
        /// <summary>
        /// Created in Init together with m_context, and both are reset to null when loading fails;
        /// GetLSharpType then returns null for every name.
        /// </summary>
        CLRSharp_Environment m_moduleIns;
        ThreadContext m_context;

        public CModuleLSharp()
        {
            m_moduleIns = null;
            m_context = null;
        }

        public bool Init(byte[] bytesVal)
        {
            m_context = null;
            // The environment routes the interpreter's log output to Unity through
            // BelterioDynLogger.
            m_moduleIns = new CLRSharp_Environment(new BelterioDynLogger());

            try
            {
                MemoryStream dll = new MemoryStream(bytesVal);
                m_moduleIns.LoadModule(dll, null, new PdbReaderProvider());
                // The context is only created once loading succeeds, and Init reports success by
                // whether the context exists.
                m_context = new ThreadContext(m_moduleIns);
            }
            catch (System.Exception e)
            {
                m_moduleIns = null;
                m_context = null;
                Debug.LogError("[Error OnInitDynamicDllSrc] : " + e.Message);
            }

          return m_context != null;
        }

        public object CreateInstance(string scriptName)
        {
            Debug.Log("Before CreateInstance");
            ICLRType type = GetLSharpType(scriptName);
            if (type == null)
            {
                return null;
            }

           // The constructor is found as the method named .ctor with an empty parameter list, so
           // only types with a parameterless constructor can be created. It is invoked in
           // m_context with no receiver and no arguments.
           IMethod methodctor = type.GetMethod(".ctor", MethodParamList.constEmpty());
            if (methodctor == null)
            {
                return null;
            }

            Debug.Log("Before methodctor.Invoke");
            object retVal = methodctor.Invoke(m_context,null,null);
            Debug.Log("End methodctor.Invoke");
            return retVal;
        }

     
		public System.Type GetScriptType(string scriptName)
        {
            // System types are tried first; otherwise the interpreted type's TypeForSystem serves
            // as its System.Type.
            System.Type t = Type.GetType(scriptName);
            if (t != null)
                return t;
            ICLRType type = GetLSharpType(scriptName);
            return type != null ? type.TypeForSystem : null;
        }

        ICLRType GetLSharpType(string scriptName)
        {
            return m_moduleIns != null ? m_moduleIns.GetType(scriptName) : null;
        }

        public object CallStaticFun(string className, string method)
        {
            return CallStaticFunEx(className, method, null);
        }

        public object CallStaticFun(string className, string method, object param)
        {
            return CallStaticFunEx(className, method, new Object[] { param });
        }
        
        public object CallStaticFun(string className, string method, object param1, object param2)
        {
            return CallStaticFunEx(className, method, new Object[] { param1, param2 });
        }

        public object CallStaticFunEx(string className, string method, object[] paramArray)
        {
            ICLRType type = GetLSharpType(className);
            if (type == null)
            {
                Debug.LogError("[Error] : CallStaticFunEx Type : " + className + "." + method);
                return null;
            }

            MethodParamList methodparmlist = null;
            // The overload is chosen from the runtime types of the arguments, each mapped through
            // the environment. Every element of paramArray must therefore be non-null, while a
            // null array selects the parameterless overload.
            if (paramArray == null)
                methodparmlist = MethodParamList.constEmpty();
            else
            {
                ICLRType[] paramTypes = new ICLRType[paramArray.Length];
                for (int i = 0; i < paramArray.Length; i++)
                {
                    paramTypes[i] = m_moduleIns.GetType(paramArray[i].GetType());
                }
                methodparmlist = MethodParamList.Make(paramTypes);
            }

            IMethod methodinfo = type.GetMethod(method, methodparmlist);
            if (methodinfo == null)
            {
                Debug.LogError("[Error] : CallStaticFunEx Method : " + className + "." + method);
                return null;
            }

            // Static calls pass null as the receiver and run in the shared context.
            return methodinfo.Invoke(m_context, null, paramArray);
        }

      	public object CallInstFun(object inst, string className, string method)
        {
            return CallInstFunEx(inst, className, method, null);
        }
		
		public object CallInstFun(object inst, string className, string method, object param)
        {
            return CallInstFunEx(inst, className, method, new Object[] { param });
        }
        public object CallInstFun(object inst, string className, string method, object param1, object param2)
        {
            return CallInstFunEx(inst, className, method, new Object[] { param1, param2 });
        }

        public object CallInstFunEx(object inst, string className, string method, object[] paramArray)
        {
            ICLRType type = GetLSharpType(className);
            if (type == null)
            {
                Debug.LogError("[Error] : CallInstFunEx Type : " + className + "." + method);
                return null;
            }

            MethodParamList methodparmlist = null;
            // Same runtime-type overload matching as CallStaticFunEx, with the same requirement
            // that every argument be non-null.
            if (paramArray == null)
                methodparmlist = MethodParamList.constEmpty();
            else
            {
                ICLRType[] paramTypes = new ICLRType[paramArray.Length];
                for (int i = 0; i < paramArray.Length; i++)
                {
                    paramTypes[i] = m_moduleIns.GetType(paramArray[i].GetType());
                }
                methodparmlist = MethodParamList.Make(paramTypes);
            }

            IMethod methodinfo = type.GetMethod(method, methodparmlist);
            if (methodinfo == null)
            {
                Debug.LogError("[Error] : CallInstFunEx Method : " + className + "." + method);
                return null;
            }

            // inst is passed as the receiver of the call, inside the shared context.
            return methodinfo.Invoke(m_context, inst, paramArray);
        }
    }

    /// <summary>
    /// Forwards CLRSharp's log, error and warning messages to the matching Unity Debug calls.
    /// </summary>
    public class BelterioDynLogger : CLRSharp.ICLRSharp_Logger
    {
        public BelterioDynLogger()
        {

        }

        public void Log(string str)
        {
            Debug.Log(str);
        }

        public void Log_Error(string str)
        {
            Debug.LogError(str);
        }

        public void Log_Warning(string str)
        {
            Debug.LogWarning(str);
        }
    }
}
