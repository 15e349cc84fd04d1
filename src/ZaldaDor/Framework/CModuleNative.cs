/*
 * Implements IModuleBase without loading any code. Init ignores its bytes and always succeeds, and
 * every lookup goes through Type.GetType, so only types the runtime can already resolve are
 * reachable. Creating instances and making static or instance calls then use plain .NET reflection
 * on those types.
 */
using UnityEngine;
using System;
using System.Reflection;
using Object = System.Object;


namespace ZaldaDor.Framework
{
    public class CModuleNative : IModuleBase
    {
      public CModuleNative()
        {
        }

        public bool Init(byte[] bytesVal)
        {
            // The byte array is unused, so there is nothing that can fail.
            return true;
        }

        public Object CreateInstance(string scriptName)
        {
            Type t = GetScriptType (scriptName);
            if (t == null)
                return null;

            // Uses the resolved type's public parameterless constructor through the type's own
            // assembly; an unresolved name returns null before this point.
            return t.Assembly.CreateInstance (scriptName);
        }

        public Type GetScriptType(string scriptName)
        {
            // A name without an assembly qualifier is only searched in the calling assembly and
            // mscorlib; other types need an assembly-qualified name.
            Type t = Type.GetType(scriptName);
            if (t != null)
                return t;

            return null;
        }

        public Object CallStaticFun(string className, string method)
        {
            return CallStaticFunEx(className, method, null);
        }

        public Object CallStaticFun(string className, string method, Object param)
        {
            return CallStaticFunEx(className, method, new Object[] { param });
        }

        public Object CallStaticFun(string className, string method, Object param1, Object param2)
        {
            return CallStaticFunEx(className, method, new Object[] {param1, param2});
        }

        public Object CallStaticFunEx(string className, string method, Object[] paramArray)
        {
            Type t = GetScriptType(className);
            if (t == null)
            {
                return null;
            }

            // Name-only lookup among public methods: an overloaded name throws
            // AmbiguousMatchException, and a missing method logs an error and yields null.
            MethodInfo minfo = t.GetMethod(method);
            if (minfo != null)
            {
                // A null target calls the method as static, and a null paramArray suits a method
                // with no parameters.
                return minfo.Invoke(null, paramArray);
            }

            Debug.LogError("[Error] : CallStaticFunEx : " + className + "." + method);
            return null;
        }

        public Object CallInstFun(Object inst, string className, string method)
        {
            return CallInstFunEx(inst, className, method, null);
        }

        public Object CallInstFun(Object inst, string className, string method, Object param)
        {
            return CallInstFunEx(inst, className, method, new Object[] { param });
        }

        public Object CallInstFun(Object inst, string className, string method, Object param1, Object param2)
        {
            return CallInstFunEx(inst, className, method, new Object[] { param1, param2 });
        }

        public Object CallInstFunEx(Object inst, string className, string method, Object[] paramArray)
        {
            Type t = GetScriptType(className);
            if (t == null)
            {
                return null;
            }

            MethodInfo minfo = t.GetMethod(method);
            if (minfo != null)
            {
                // inst must be an instance of the resolved type or a derived one, or Invoke
                // rejects it.
                return minfo.Invoke(inst, paramArray);
            }

            Debug.LogError("[Error] : CallInstFunEx : " + className + "." + method);
            return null;
        }
    }
}
