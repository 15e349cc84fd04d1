// Stand-in of the L# interpreter (CLRSharp): a type, and its methods found by name and exact parameter types.
using System.Reflection;

namespace CLRSharp
{
    public interface ICLRType
    {
        System.Type TypeForSystem { get; }
        /// <summary>
        /// The method of that name whose parameter types are exactly those of types; ".ctor" is the
        /// constructor. Null when there is none.
        /// </summary>
        IMethod GetMethod(string funcname, MethodParamList types);
    }

    class CLRType : ICLRType
    {
        const BindingFlags c_flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        System.Type m_type;

        public CLRType(System.Type type)
        {
            m_type = type;
        }

        public System.Type TypeForSystem
        {
            get { return m_type; }
        }

        public IMethod GetMethod(string funcname, MethodParamList types)
        {
            if (funcname == ".ctor")
            {
                foreach (ConstructorInfo ctor in m_type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (_Match(ctor.GetParameters(), types))
                    {
                        return new CLRMethod(ctor);
                    }
                }
                return null;
            }

            foreach (MethodInfo method in m_type.GetMethods(c_flags))
            {
                if (method.Name == funcname && _Match(method.GetParameters(), types))
                {
                    return new CLRMethod(method);
                }
            }
            return null;
        }

        static bool _Match(ParameterInfo[] parameters, MethodParamList types)
        {
            if (parameters.Length != types.Count)
            {
                return false;
            }
            for (int i = 0; i < parameters.Length; ++i)
            {
                if (parameters[i].ParameterType != types[i].TypeForSystem)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
