/*
 * Both helpers reach the screen. ScreenTurnOn needs only the application context, while
 * KeepScreenOn acts on the window of MainActivity.Current and does nothing when that is null.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace SpeedCam.Utility
{
    public static class SpeedPowerManager
    {
        /// <summary>
        /// Wakes the screen with a short wake lock, so an alarm is seen even when the screen was
        /// off.
        /// </summary>
        public static void ScreenTurnOn()
        {
            PowerManager powerManager = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
            PowerManager.WakeLock wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, "SpeedCam:ScreenTurnOn");
            // The lock releases itself after 3000 ms, so no Release call is needed, and each call
            // makes a fresh lock.
            wakeLock.Acquire(3000);
        }

        public static void KeepScreenOn(bool on)
        {
            var activity = MainActivity.Current;
            // The activity is captured once, so the flag goes to the same window even if Current
            // changes before the posted action runs.
            activity?.RunOnUiThread(() =>
            {
                if (on)
                {
                    activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }
            });
        }
    }
}
