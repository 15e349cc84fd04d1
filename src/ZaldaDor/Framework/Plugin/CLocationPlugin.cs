/*
 * Gives the game location data from an Android Java service through one lazily created shared
 * instance, with each public method forwarding to a private helper that calls a static Java
 * method. The Java handle is created only by InitLocation or OpenSetting, so status and
 * coordinates read before either call return fallbacks without touching Java.
 */
using UnityEngine;

namespace ZaldaDor.Framework.Plugin
{
    public class CLocationPlugin
    {
        /// <summary>
        /// Stays null until init or OpenSetting, and every getter tests it to pick a fallback.
        /// </summary>
        AndroidJavaClass jClsLBSService = null;
        #region  Instance

        private static CLocationPlugin s_Instance;
        public CLocationPlugin()
        {
        }

        /// <summary>
        /// The constructor is public, so an instance built with new holds its own separate handle.
        /// </summary>
        public static CLocationPlugin GetInstance()
        {
            if (s_Instance != null)
                return s_Instance;

            s_Instance = new CLocationPlugin();
            return s_Instance;
        }
        #endregion

        #region Public API
		
		bool AndroidLocationInit()
		{
			if (jClsLBSService == null) {
				jClsLBSService = new AndroidJavaClass("com.plugin.location.LocationService");
			}
            return jClsLBSService.CallStatic<bool>("StartService");
		}
		
		void AndroidLocationStop()
		{
			if (jClsLBSService != null) {
				// The StopService result is dropped and the handle kept, so getters still query
				// Java after a stop.
				jClsLBSService.CallStatic<bool>("StopService");
			}
		}
		
		int AndroidLocationGetStatus()
		{
			if (jClsLBSService != null) {
				return jClsLBSService.CallStatic<int>("GetServiceState");
			} 
			else 
			{
				return 0;
			}
		}
		
		double AndroidLocationGetLatitude()
		{
			if (jClsLBSService != null) {
				return jClsLBSService.CallStatic<double>("GetLatitude");
			} 
			else 
			{
				return -1;
			}
		}
		
		double AndroidLocationGetLongitude() 
		{
			if (jClsLBSService != null) {
				return jClsLBSService.CallStatic<double>("GetLongitude");
			} 
			else 
			{
				return -1;
			}
		}
		
		public bool InitLocation()
		{
            return AndroidLocationInit();
		}
		
		public void StopLocation()
		{
            AndroidLocationStop();
		}
		
		public double GetLatitude()
		{
            return AndroidLocationGetLatitude();
		}
		
		public double GetLongtitude()
		{
            return AndroidLocationGetLongitude();
		}
		
		public enumLocationState GetState()
		{
			// The raw integer is cast without a range check, and before init it is 0.
			return (enumLocationState)AndroidLocationGetStatus();
		}
		
		public void OpenSetting()
		{
			Debug.Log ("OpenSetting");
			if (jClsLBSService == null) {
				jClsLBSService = new AndroidJavaClass("com.plugin.location.LocationService");
			}
			jClsLBSService.CallStatic ("OpenLBSSetting");
		}
        #endregion
    }
}
