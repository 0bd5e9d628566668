/*
 * Shows the current speed on the fixed-camera screen and, while an alarm is active, the speed
 * limit and the distance to the camera. OnCreateView finds the three text views and hides the two
 * alarm fields. UpdateState can be called from any thread and copies a state snapshot into those
 * views on the main thread.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Text;
using Java.Util;
using SpeedCam.Utility;
using Xamarin.Essentials;

namespace SpeedCam.Fragments {
    public class FragmentSpeedFix : AndroidX.Fragment.App.Fragment {

        #region Singleton
        public static FragmentSpeedFix Instance { get { return lazy.Value; } }
        /// <summary>
        /// Lazy creates a single shared instance, so UpdateState always targets the fragment
        /// reached through Instance.
        /// </summary>
        private static readonly Lazy<FragmentSpeedFix> lazy = new Lazy<FragmentSpeedFix>(() => new FragmentSpeedFix());
        #endregion

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        private DateTime StartTime = DateTime.Now;

        #region UI
        View thisView;
        TextView tvClock;
        TextView tvSpeedCurrent;
        TextView tvSpeedLimit;
        TextView tvAlarmDistance;
        Button btnSetting;
        Button btnBackgroundService;
        Button btnShare;
        LinearLayout llSpeedNavi;
        public TextView tvLocationPermission;

        public Button SettingButton { get { return btnSetting; } }
        public Button BackgroundServiceButton { get { return btnBackgroundService; } }
        public Button ShareButton { get { return btnShare; } }
        public LinearLayout SpeedNavi { get { return llSpeedNavi; } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);

            thisView = inflater.Inflate(Resource.Layout.fragment_speed_fix, null);
            #region 內建相機

            tvSpeedCurrent = thisView.FindViewById<TextView>(Resource.Id.tv_fix_speed_current);
            tvSpeedLimit = thisView.FindViewById<TextView>(Resource.Id.tv_fix_speed_limit);
            tvAlarmDistance = thisView.FindViewById<TextView>(Resource.Id.tv_alarm_distance);
            // The alarm fields start hidden, so the screen shows only the speed until a state with
            // IsAlarm arrives.
            tvSpeedLimit.Visibility = ViewStates.Gone;
            tvAlarmDistance.Visibility = ViewStates.Gone;

            #endregion

            return thisView;
        }


        public override void OnActivityResult(int requestCode, int resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);
        }
        #endregion

        #region Function
        public void UpdateState(SCFloatViewState state) {
            try {

                // View changes must happen on the main thread, so the work is posted there. The
                // catch covers only the posting call, not the posted action, which runs later.
                MainThread.BeginInvokeOnMainThread(() => {
                    // Updates that arrive while the fragment is not resumed are dropped. The null
                    // checks cover calls made before OnCreateView has found the views.
                    if (!IsResumed)
                        return;
                    if (tvSpeedCurrent == null || tvAlarmDistance == null || tvSpeedLimit == null)
                        return;
                    tvSpeedCurrent.Text = state.CurrentSpeed;
                    tvAlarmDistance.Text = state.AlarmDistance;
                    tvSpeedLimit.Text = state.LimitSpeed;
                    // The limit and distance are shown together, only while the state reports an
                    // alarm. They collapse with Gone, so they take no space when hidden.
                    var vsAlarm = state.IsAlarm ? ViewStates.Visible : ViewStates.Gone;
                    tvAlarmDistance.Visibility = vsAlarm;
                    tvSpeedLimit.Visibility = vsAlarm;
                });
            } catch { }
        }
        #endregion
    }
}
