// Stand-in of the L# interpreter (CLRSharp): the logger interface the host hands to the environment.
namespace CLRSharp
{
    public interface ICLRSharp_Logger
    {
        void Log(string str);
        void Log_Warning(string str);
        void Log_Error(string str);
    }
}
