// Stand-in of the L# interpreter (CLRSharp): the context calls run in, bound to one environment.
namespace CLRSharp
{
    public class ThreadContext
    {
        public ThreadContext(CLRSharp_Environment env)
        {
        }
    }
}
