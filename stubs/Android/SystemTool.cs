// Stand-in of the Java class com.plugin.systemtool.SystemTool (the system tool plug-in): the app version
// is the environment variable "appVersion"; a restart is only counted, as no device restarts here.
namespace com.plugin.systemtool
{
    public class SystemTool
    {
        public static int s_restartCount = 0;

        public static string GetAppVersion()
        {
            string val = System.Environment.GetEnvironmentVariable("appVersion");
            return val != null ? val : "1.0";
        }

        public static void RestartApp()
        {
            s_restartCount++;
        }
    }
}
