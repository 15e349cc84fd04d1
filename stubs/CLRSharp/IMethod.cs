// Stand-in of the L# interpreter (CLRSharp): a callable method or constructor.
using System.Reflection;

namespace CLRSharp
{
    public interface IMethod
    {
        /// <summary>
        /// Calls the method on _this (null for a static method) with _params; a constructor ignores
        /// _this and returns the new object.
        /// </summary>
        object Invoke(ThreadContext context, object _this, object[] _params);
    }

    class CLRMethod : IMethod
    {
        MethodBase m_method;

        public CLRMethod(MethodBase method)
        {
            m_method = method;
        }

        public object Invoke(ThreadContext context, object _this, object[] _params)
        {
            ConstructorInfo ctor = m_method as ConstructorInfo;
            if (ctor != null)
            {
                return ctor.Invoke(_params);
            }
            return m_method.Invoke(_this, _params);
        }
    }
}
