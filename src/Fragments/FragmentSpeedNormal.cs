/*
 * Shows only the current speed. OnCreateView seeds the text from the last stored state, and
 * UpdateState replaces it on the main thread while the fragment is resumed.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using SpeedCam.Utility;
using Xamarin.Essentials;

namespace SpeedCam.Fragments {
    public class FragmentSpeedNormal : AndroidX.Fragment.App.Fragment {

        #region Singleton
        public static FragmentSpeedNormal Instance { get { return lazy.Value; } }
        private static readonly Lazy<FragmentSpeedNormal> lazy = new Lazy<FragmentSpeedNormal>(() => new FragmentSpeedNormal());
        #endregion

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }


        #region UI
        View thisView;

        TextView tvSpeedCurrentNormal;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);

            thisView = inflater.Inflate(Resource.Layout.fragment_speed_normal, null);
            tvSpeedCurrentNormal = thisView.FindViewById<TextView>(Resource.Id.tv_speed_current_normal);
            // When no state has been stored yet, a dash placeholder is shown until the first
            // update, so the view is not blank.
            tvSpeedCurrentNormal.Text = AppData.FloatViewState == null ? "- -" : AppData.FloatViewState.CurrentSpeed;

            return thisView;
        }
        #endregion

        #region Function
        public void UpdateState(SCFloatViewState state) {
            try {
                // The lambda runs later on the main thread, so the catch covers only the
                // scheduling call.
                MainThread.BeginInvokeOnMainThread(() => {
                    // Updates that arrive while the fragment is not resumed, or before the text
                    // view is found, are skipped; the next OnCreateView reseeds the text from
                    // AppData.FloatViewState.
                    if (!IsResumed)
                        return;
                    if (tvSpeedCurrentNormal == null)
                        return;
                    tvSpeedCurrentNormal.Text = state.CurrentSpeed;
                });
            } catch { }



        }
        #endregion

    }
}
