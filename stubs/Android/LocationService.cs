// Stand-in of the Java class com.plugin.location.LocationService (the location plug-in): the position comes
// from the settings (environment variables "latitude" and "longitude").
using System.Globalization;

namespace com.plugin.location
{
    public class LocationService
    {
        // Same values as enumLocationState: 0 stopped, 1 running.
        const int c_stateStopped = 0;
        const int c_stateRunning = 1;

        static int s_state = c_stateStopped;

        /// <summary>
        /// Times the system's location settings page was opened.
        /// </summary>
        public static int s_settingOpenCount = 0;

        public static bool StartService()
        {
            s_state = c_stateRunning;
            return true;
        }

        public static bool StopService()
        {
            s_state = c_stateStopped;
            return true;
        }

        public static int GetServiceState()
        {
            return s_state;
        }

        public static double GetLatitude()
        {
            return _GetSetting("latitude");
        }

        public static double GetLongitude()
        {
            return _GetSetting("longitude");
        }

        public static void OpenLBSSetting()
        {
            s_settingOpenCount++;
        }

        // 0 when the setting is missing or not a number.
        static double _GetSetting(string key)
        {
            double val;
            string str = System.Environment.GetEnvironmentVariable(key);
            return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out val) ? val : 0.0;
        }
    }
}
