/*
 * Acts as a trampoline: on each start it brings up MainActivity in single-top mode through a
 * PendingIntent and then finishes itself, so it does not stay on screen.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;


namespace SpeedCam
{
    [Activity(Label = "MainActivityLauncher")]
    public class MainActivityLauncher : AppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }
        protected override void OnStart()
        {
            base.OnStart();

            Intent launchIntent = new Intent(this, typeof(MainActivity));
            launchIntent.SetFlags(ActivityFlags.SingleTop);
            launchIntent.SetAction(Intent.ActionView);
            // From API 31 a PendingIntent without a mutability flag is rejected, so Mutable is set
            // there.
            PendingIntentFlags flags = global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.S ? PendingIntentFlags.Mutable : 0;
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, launchIntent, flags);
            pendingIntent.Send();
            this.Finish();
        }
    }
}
