// Stand-in of the Java class com.plugin.config.PluginConfig (the config plug-in): a setting is the process
// environment variable of that key.
namespace com.plugin.config
{
    public class PluginConfig
    {
        public static string getConfig(string key, string defaultVal)
        {
            string val = System.Environment.GetEnvironmentVariable(key);
            return val != null ? val : defaultVal;
        }
    }
}
