/*
 * Each one-second GPS fix passes to the tracker only by assigning CarPosition. Nothing comes back
 * to the service except through UpdateNotification, which the caller feeds an SCFloatViewState.
 * OnCreate sets AppData.GeoService and AppData.FloatView first, then goes foreground, and asks for
 * GPS updates last. OnDestroy undoes these steps in reverse: it stops the updates, destroys the
 * float view, drops the notification and clears AppData.GeoService.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace SpeedCam.Utility
{
    /// <summary>
    /// Foreground service that follows the GPS while detection runs. It hands each fix to the
    /// camera tracker, owns the floating view, and shows the current state in its notification;
    /// tapping the notification opens MainActivityLauncher.
    /// </summary>
    [Service]
    public class GeoService : Service, ILocationListener
    {
        /// <summary>
        /// StartForeground and Notify share this id, so each UpdateNotification replaces the
        /// foreground notification instead of adding a second one.
        /// </summary>
        const int NotificationId = 1;
        const string ChannelId = "SpeedCam";

        LocationManager locationManager;
        NotificationManager notificationManager;
        PendingIntent contentIntent;

        public override IBinder OnBind(Intent intent)
        {
            // Returning null refuses binding, so the service can only be started.
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            AppData.GeoService = this;
            AppData.FloatView = new SCFloatView(this);

            notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(new NotificationChannel(ChannelId, "測速照相", NotificationImportance.Low));
            Intent launchIntent = new Intent(this, typeof(MainActivityLauncher));
            // From Android 12 (API level S) a PendingIntent must declare its mutability, so
            // Mutable is passed there; older versions get no flags.
            PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Mutable : 0;
            contentIntent = PendingIntent.GetActivity(this, 0, launchIntent, flags);
            StartForeground(NotificationId, BuildNotification("偵測中"));

            locationManager = (LocationManager)GetSystemService(LocationService);
            // A 1000 ms minimum interval and a 0 m minimum distance mean fixes keep arriving while
            // the car stands still; each one goes to OnLocationChanged.
            locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 0, this);
        }

        public void OnLocationChanged(Location location)
        {
            // Fixes that arrive before a tracker exists are dropped, not queued.
            if (AppData.AppCamTracker != null)
            {
                AppData.AppCamTracker.CarPosition = location;
            }
        }

        public void UpdateNotification(SCFloatViewState state)
        {
            string text = $"速度 {state.CurrentSpeed} km/h";
            // A fixed camera wins over a zone, and with neither only the speed is shown; for
            // example CurrentSpeed "62" with both null gives "速度 62 km/h".
            if (state.CamTrackedFix != null)
            {
                text += $"，限速 {state.LimitSpeed}，距離 {state.AlarmDistance}";
            }
            else if (state.CamTrackedInt != null)
            {
                text += $"，區間限速 {state.LimitSpeedInt}，平均 {state.AverageSpeed} km/h，剩餘 {state.AlarmDistanceInt} {state.AlarmTimeInt}";
            }
            notificationManager.Notify(NotificationId, BuildNotification(text));
        }

        Notification BuildNotification(string text)
        {
            return new Notification.Builder(this, ChannelId)
                .SetContentTitle("測速照相")
                .SetContentText(text)
                .SetSmallIcon(Resource.Drawable.ic_navigation_black_24dp)
                .SetOngoing(true)
                .SetContentIntent(contentIntent)
                .Build();
        }

        public override void OnDestroy()
        {
            // Updates stop first so that no fix reaches the tracker while the view and
            // notification are being torn down.
            locationManager.RemoveUpdates(this);
            AppData.FloatView?.DestroyFloatView();
            StopForeground(true);
            AppData.GeoService = null;
            base.OnDestroy();
        }
    }
}
