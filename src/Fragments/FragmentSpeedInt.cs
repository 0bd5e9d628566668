/*
 * Shows five values from the state: current speed, average speed, and the LimitSpeedInt,
 * AlarmDistanceInt and AlarmTimeInt strings. OnCreateView looks up the text views, and UpdateState
 * copies each state snapshot into them on the main thread.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SpeedCam.Utility;
using Xamarin.Essentials;

namespace SpeedCam.Fragments {
    public class FragmentSpeedInt : AndroidX.Fragment.App.Fragment {

        #region Singleton
        public static FragmentSpeedInt Instance { get { return lazy.Value; } }
        /// <summary>
        /// Lazy gives one shared instance, which is reused each time the fragment is shown.
        /// </summary>
        private static readonly Lazy<FragmentSpeedInt> lazy = new Lazy<FragmentSpeedInt>(() => new FragmentSpeedInt());
        #endregion

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }


        #region UI
        View thisView;

        TextView tvIntSpeedCurrent;
        TextView tvIntSpeedLimit;
        TextView tvIntSpeedAverage;
        TextView tvIntAlarmDistance;
        TextView tvIntAlarmTime;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);

            thisView = inflater.Inflate(Resource.Layout.fragment_speed_int, null);
            #region 內建相機
            // Visibility is never changed here, so all five fields stay shown whether or not an
            // alarm is active.
            tvIntSpeedCurrent = thisView.FindViewById<TextView>(Resource.Id.tv_int_speed_current);
            tvIntSpeedLimit = thisView.FindViewById<TextView>(Resource.Id.tv_int_speed_limit);
            tvIntSpeedAverage = thisView.FindViewById<TextView>(Resource.Id.tv_int_speed_avg);
            tvIntAlarmDistance = thisView.FindViewById<TextView>(Resource.Id.tv_int_alarm_distance);
            tvIntAlarmTime = thisView.FindViewById<TextView>(Resource.Id.tv_int_alarm_time);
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

                // Posts to the main thread because the text views may only be touched there; the
                // catch guards only the posting call.
                MainThread.BeginInvokeOnMainThread(() => {
                    // Drops updates while the fragment is not resumed, and before all five views
                    // exist, so no text is written to a null view.
                    if (!IsResumed)
                        return;
                    if (tvIntSpeedCurrent == null || tvIntSpeedLimit == null || tvIntSpeedAverage == null || tvIntAlarmDistance == null || tvIntAlarmTime == null)
                        return;
                    tvIntSpeedCurrent.Text = state.CurrentSpeed;
                    tvIntAlarmDistance.Text = state.AlarmDistanceInt;
                    tvIntSpeedLimit.Text = state.LimitSpeedInt;
                    tvIntSpeedAverage.Text = state.AverageSpeed;
                    tvIntAlarmTime.Text = state.AlarmTimeInt;
                });
            } catch { }
        }
        #endregion
    }
}
