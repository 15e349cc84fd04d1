// Stand-in of the L# interpreter (CLRSharp): the parameter types a method is looked up by.
using System.Collections.Generic;

namespace CLRSharp
{
    public class MethodParamList : List<ICLRType>
    {
        public static MethodParamList constEmpty()
        {
            return new MethodParamList();
        }

        public static MethodParamList Make(ICLRType[] types)
        {
            MethodParamList list = new MethodParamList();
            list.AddRange(types);
            return list;
        }
    }
}
