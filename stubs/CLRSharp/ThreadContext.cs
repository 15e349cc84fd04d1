// Stand-in of the L# interpreter (CLRSharp): the context calls run in, bound to one environment.
namespace CLRSharp
{
    public class ThreadContext
    {
        public CLRSharp_Environment environment { get; private set; }

        public ThreadContext(CLRSharp_Environment env)
        {
            environment = env;
        }
    }
}
