using System;

namespace ZaldaDor.Framework
{
    /// <summary>
    /// What every script module offers: load from bytes, find types, make instances and call
    /// static or instance methods by name.
    /// </summary>
    public interface IModuleBase
    {
        bool Init(byte[] bytesVal);

        Object CreateInstance(string scriptName);

        Type GetScriptType(string scriptName);

        Object CallStaticFun(string className, string method);

        Object CallStaticFun(string className, string method, Object param);

        Object CallStaticFun(string className, string method, Object param1, Object param2);

        Object CallStaticFunEx(string className, string method, Object[] paramArray);

        Object CallInstFun(Object inst, string className, string method);

        Object CallInstFun(Object inst, string className, string method, Object param);

        Object CallInstFun(Object inst, string className, string method, Object param1, Object param2);

        Object CallInstFunEx(Object inst, string className, string method, Object[] paramArray);
    }
}
