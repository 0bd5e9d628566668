/*
 * Hosts the speed screen: a blinking clock, three action buttons, a location-permission prompt and
 * a child container (frgSpeed) that shows one of three speed sub-fragments. UpdateState receives
 * an SCFloatViewState, chooses normal, fixed-camera or interval-camera mode from which
 * tracked-camera fields are set, navigates the container only when that mode changes, and then
 * passes the state on to the matching sub-fragment. SpeedMode records the mode currently shown,
 * and resetting it to -1 makes the next UpdateState navigate again. CanUpdateState gates
 * UpdateState: OnStop and the settings and background buttons clear it, while OnStart and
 * OnCreateView set it again.
 */
using System;
using System.Timers;
using Android.App;
using AndroidX.AppCompat.App;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using System.Threading.Tasks;

using static Android.Views.ViewGroup.LayoutParams;
using static Android.Views.View;

using Android.Content;
using Android.Net;
using Android.Content.PM;

using SpeedCam.Utility;

namespace SpeedCam.Fragments
{
    public class FragmentSpeed : AndroidX.Fragment.App.Fragment
    {
        private View thisView;
        public TextView tvClock;
        private Button btnSetting;
        private Button btnBackgroundService;
        private Button btnShare;
        private LinearLayout llSpeedNavi;
        public TextView tvLocationPermission;

        /// <summary>
        /// Instance returns one object that is built on its first access and then shared.
        /// </summary>
        private static readonly Lazy<FragmentSpeed> lazy = new Lazy<FragmentSpeed>(() => new FragmentSpeed());

        public static FragmentSpeed Instance { get { return lazy.Value; } }
        public Button SettingButton { get { return btnSetting; } }
        public Button BackgroundServiceButton { get { return btnBackgroundService; } }
        public Button ShareButton { get { return btnShare; } }
        public LinearLayout SpeedNavi { get { return llSpeedNavi; } }

        private DateTime StartTime = DateTime.Now;
        private bool CanUpdateState = true;

        /// <summary>
        /// -1 means no mode is shown yet; 0, 1 and 2 are the normal, fixed and interval modes
        /// chosen in UpdateState.
        /// </summary>
        public int SpeedMode = -1;

        public FragmentSpeed()
        {
            // The constructor starts the timer, so it ticks every 500 ms before any view exists;
            // ticks do nothing until OnCreateView assigns tvClock.
            var clockTimer = new Timer(500);
            var timer_blink = false;
            clockTimer.Elapsed += (s, e) =>
            {
                if (tvClock == null) return;
                // The flag alternates on each tick, so the colon shows for one tick and a space
                // for the next, making one blink per second. It is copied to a local so the posted
                // lambda uses this tick's value, even if the next tick flips the shared flag
                // first.
                bool blink = timer_blink = !timer_blink;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (blink) tvClock.Text = DateTime.Now.ToString("H:mm");
                    else tvClock.Text = DateTime.Now.ToString("H mm");
                });
            };
            clockTimer.Start();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The layout is inflated with no parent, so it is not attached to container here.
            thisView = inflater.Inflate(Resource.Layout.fragment_speed, null);

            tvClock = thisView.FindViewById<TextView>(Resource.Id.tvClock);
            tvClock.Visibility = AppData.Settings.VisibleClock ? ViewStates.Visible : ViewStates.Gone;
            tvClock.Text = DateTime.Now.ToString("H:mm");

            // 一開始導入一般速度頁面
            AppNavigation.NavigateTo(FragmentSpeedNormal.Instance, MainActivity.Current, Resource.Id.frgSpeed);

            llSpeedNavi = thisView.FindViewById<LinearLayout>(Resource.Id.llSpeedNavi);
            btnSetting = thisView.FindViewById<Button>(Resource.Id.btnSetting);
            btnBackgroundService = thisView.FindViewById<Button>(Resource.Id.btnBackgroundService);
            btnShare = thisView.FindViewById<Button>(Resource.Id.btnShare);
            btnSetting.Click += BtnSetting_Click;
            btnBackgroundService.Click += BtnBackgroundService_Click;
            btnShare.Click += BtnShare_Click;

            // The buttons start disabled when the last ad click was under 2 or over 7 days ago.
            // For example, 1 day disables them and 3 days leaves them enabled.
            var diff_days = (DateTime.Now - AppData.Settings.AdClickTime).TotalDays;
            if (diff_days < 2 || diff_days > 7)
            {
                btnSetting.Enabled = false;
                btnBackgroundService.Enabled = false;
                btnShare.Enabled = false;
            }
            // The background task checks every 200 ms, for at most 5 seconds, whether the ad has
            // loaded. It then enables all three buttons on the UI thread in either case.
            Task.Factory.StartNew(() =>
            {
                var start_time = DateTime.Now;
                while ((DateTime.Now - start_time).TotalSeconds < 5)
                {
                    Task.Delay(200).Wait();
                    if (MainActivity.Current.IsAdLoaded) break;
                }
                MainActivity.Current.RunOnUiThread(() =>
                {
                    btnSetting.Enabled = true;
                    btnBackgroundService.Enabled = true;
                    btnShare.Enabled = true;
                });
            });

            tvLocationPermission = thisView.FindViewById<TextView>(Resource.Id.tvLocationPermission);
            tvLocationPermission.Click += (s, e) =>
            {
                // Opens this package's app-details settings page with request code 99, then
                // finishes the activity and the activities below it in the same task.
                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivityForResult(intent, 99);
                MainActivity.Current.FinishAffinity();
            };

            CanUpdateState = true;
            return thisView;
        }

        public override void OnStart()
        {
            // Clearing the mode makes the next UpdateState navigate to the correct sub-fragment,
            // even if the container was left showing another one.
            SpeedMode = -1;
            CanUpdateState = true;
            base.OnStart();
        }

        public override void OnStop()
        {
            CanUpdateState = false;
            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// For request 99, the prompt is hidden only when both fine and coarse location are
        /// granted. If either one is missing, it stays visible.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 99)
            {
                if (Context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Granted
                    && Context.CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                {
                    tvLocationPermission.Visibility = ViewStates.Gone;
                }
                else
                {
                    tvLocationPermission.Visibility = ViewStates.Visible;
                }
            }
        }

        private void BtnShare_Click(object sender, EventArgs e)
        {
            AppData.IsAllowHidden = true;
            SpeedMode = -1;

            var shareRequest = new ShareTextRequest
            {
                Uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + Activity.PackageName).ToString()
            };
            // The share request is started but not awaited, so the click handler returns at once.
            shareRequest.Title = "測速照相";
            Share.RequestAsync(shareRequest);
        }

        private void BtnBackgroundService_Click(object sender, EventArgs e)
        {
            AppData.IsAllowHidden = true;
            SpeedMode = -1;
            // After this, UpdateState does nothing until OnStart or OnCreateView sets the flag
            // back to true.
            CanUpdateState = false;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                AppData.MoveToBack();
            });
        }

        private void BtnSetting_Click(object sender, EventArgs e)
        {
            SpeedMode = -1;
            CanUpdateState = false;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The container is emptied before settings is pushed. The Push callback calls
                // UpdateState with the current AppData.FloatViewState, but that call returns early
                // unless CanUpdateState has been set true again.
                AppNavigation.NavigateTo(FragmentEmpty.Instance, MainActivity.Current, Resource.Id.frgSpeed);
                AppNavigation.Push(FragmentSetting.Instance, (frg) =>
                {
                    UpdateState(AppData.FloatViewState);
                });
            });
        }

        public void UpdateState(SCFloatViewState state)
        {
            // Updates are skipped when they are disabled, when no view has been created yet, when
            // the fragment is not resumed, or while the floating view is shown.
            if (!CanUpdateState) return;
            if (thisView == null) return;
            try
            {
                if (!IsResumed) return;
                if (AppData.FloatView._floatingView.IsShown) return;

                // 判斷目前狀態
                if (state.CamTrackedFix == null && state.CamTrackedInt == null && SpeedMode != 0)
                {
                    // This branch runs when neither camera is tracked.
                    SpeedMode = 0;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AppNavigation.NavigateTo(FragmentSpeedNormal.Instance, MainActivity.Current, Resource.Id.frgSpeed);
                    });
                }
                else if (state.CamTrackedFix != null && SpeedMode != 1)
                {
                    // This branch is checked before the interval branch, so a fixed camera wins
                    // when both are tracked. For example, if Fix and Int are both set, the mode is
                    // 1.
                    SpeedMode = 1;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AppNavigation.NavigateTo(FragmentSpeedFix.Instance, MainActivity.Current, Resource.Id.frgSpeed);
                    });
                }
                else if (state.CamTrackedFix == null && state.CamTrackedInt != null && SpeedMode != 2)
                {
                    // This branch runs only when an interval camera is tracked and no fixed camera
                    // is.
                    SpeedMode = 2;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AppNavigation.NavigateTo(FragmentSpeedInt.Instance, MainActivity.Current, Resource.Id.frgSpeed);
                    });
                }

                // Forwarding runs on every call on the caller's thread, while navigation is only
                // posted to the main thread. A sub-fragment can therefore receive state before its
                // navigation has run.
                if (SpeedMode == 0) FragmentSpeedNormal.Instance?.UpdateState(state);
                if (SpeedMode == 1) FragmentSpeedFix.Instance ?.UpdateState(state);
                if (SpeedMode == 2) FragmentSpeedInt.Instance ?.UpdateState(state);
            }
            catch
            {
                // 忽略其餘錯誤(主要系因 UI 物件 Disposed 所致)
            }
        }

        public void SwitchSpeedUI()
        {
        }
    }
}
