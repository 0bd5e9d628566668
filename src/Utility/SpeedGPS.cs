/*
 * IsOpenGps asks the system LocationManager, through the application context, whether the GPS
 * provider is on. OpenGPS opens the settings screen so the user can switch it on, and the result
 * comes back to the calling activity.
 */
using Android.App;
using Android.Content;
using Android.Locations;

namespace SpeedCam.Utility
{
    public static class SpeedGPS
    {
        public static bool IsOpenGps()
        {
            LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            return locationManager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        /// <summary>
        /// Opens the location settings page; MainActivity handles its result as request 995.
        /// </summary>
        public static void OpenGPS(Activity activity)
        {
            activity.StartActivityForResult(new Intent(Android.Provider.Settings.ActionLocationSourceSettings), 995);
        }
    }
}
