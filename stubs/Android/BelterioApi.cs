// Stand-in of the Java class com.plugin.belterio.BelterioApi (the game's own plug-in): a value is the
// process environment variable of that key.
namespace com.plugin.belterio
{
    public class BelterioApi
    {
        public static string BelterioGetAny(string key, string defaultVal)
        {
            string val = System.Environment.GetEnvironmentVariable(key);
            return val != null ? val : defaultVal;
        }
    }
}
