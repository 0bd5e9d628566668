/*
 * Builds the settings screen. It loads each switch and the auto-close spinner from
 * AppData.Settings when the view is created, and in OnStop it writes them back, saves them and
 * applies the keep-screen-on choice, so changes persist only when the fragment stops. A badge
 * shows how many camera records the server has beyond the local RecordNo, and it is filled
 * asynchronously after the view is returned. The update button downloads those records one by one
 * behind a cancellable progress dialog, merges them into AppData.CamRecords, advances the counters
 * and saves both settings and records. The other controls open the store listing, the share sheet
 * or a verification screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using SpeedCam.Utility;
using Xamarin.Essentials;
using static Android.Provider.Telephony;
using ProgressDialog = Android.App.ProgressDialog;

namespace SpeedCam.Fragments {
    public class FragmentSetting : AndroidX.Fragment.App.Fragment {
        #region Singleton
        public static FragmentSetting Instance { get { return lazy.Value; } }
        /// <summary>
        /// Lazy creates one shared instance on the first read of Instance, so the same fragment
        /// object and its view fields are reused each time it is shown.
        /// </summary>
        private static readonly Lazy<FragmentSetting> lazy = new Lazy<FragmentSetting>(() => new FragmentSetting());
        #endregion

        public override async void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        #region UI
        View thisView;
        TextView tvUpdateBadge;
        Button btnUpdateData;

        Button btnRecordVerify;
        Switch swKeepScreenOn;
        Switch swWakeupScreenAuto;
        Switch swVoiceOpenClose;
        Switch swVoiceAlarm;
        Switch swVoiceOverSpeed;
        Switch swSoundAlarm;
        Switch swAppCloseAuto;
        Switch swClock;
        Spinner spnAppTimeout;            
        /// <summary>
        /// The values are minutes, and the item at index i stands for (i + 1) * 10. OnStop and the
        /// selection step in OnCreateView both rely on that mapping, so reordering these values
        /// would break it.
        /// </summary>
        string[] AppTimeouts = { "10", "20", "30", "40", "50", "60" };
        TextView tvShareApp;
        TextView tvRateApp;
        TextView tvOurApp;
        TextView tvUninstallApp;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
             Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);

            thisView = inflater.Inflate(Resource.Layout.fragment_setting, null);
            #region 資料更新
            tvUpdateBadge = thisView.FindViewById<TextView>(Resource.Id.tvUpdateBadge);
            btnUpdateData = thisView.FindViewById<Button>(Resource.Id.btn_update_data);
            btnUpdateData.Click += async (s, e) => {
                // The badge becomes visible only after the background count at the end of
                // OnCreateView finds a nonzero difference, so a click before that count arrives
                // takes the no-update branch.
                if (tvUpdateBadge.Visibility == ViewStates.Visible) {
                    var no = await AppData.CamDatabase.GetCamRecordNo(); // Server資料量
                    AlertDialog.Builder alert = new AlertDialog.Builder(Context);
                    bool bCanceled = false;
                    // This is the number of pending records: a server count of 120 with a local
                    // RecordNo of 100 gives 20, which also becomes the progress maximum.
                    var dNo = no - AppData.Settings.RecordNo;
                    ProgressDialog dlgUpdate = new ProgressDialog(Context);
                    dlgUpdate.SetTitle("測速照相 - 資料更新");
                    dlgUpdate.SetMessage("更新進度：");
                    dlgUpdate.SetProgressStyle(Android.App.ProgressDialogStyle.Horizontal);
                    dlgUpdate.Max = dNo;
                    dlgUpdate.Indeterminate = false;
                    // Back cannot close the dialog. Only the cancel button stops the download, by
                    // setting bCanceled.
                    dlgUpdate.SetCancelable(false);
                    dlgUpdate.SetButton("取消", (n, p) => { bCanceled = true; });
                    dlgUpdate.Show();
                    var rChange = new System.Collections.Generic.List<CamRecord>();
                    // Fetches change records one at a time, from the local RecordNo up to the
                    // server count. Each fetch is awaited, so the cancel button can set the flag
                    // between fetches and stop the loop before the next one.
                    for (int i = AppData.Settings.RecordNo; i < no && !bCanceled; ++i) {
                        rChange.Add(await AppData.CamDatabase.GetCamRecordChange(i));
                        dlgUpdate.IncrementProgressBy(1);
                    }
                    if (!bCanceled)
                        dlgUpdate.Dismiss();
                    // True if the loop finished, false if cancelled.
                    var ret = !bCanceled;
                    // 數據更新後存檔
                    AppData.CamRecords = CamRecord.UpdateList(AppData.CamRecords, rChange);
                    // A completed run jumps to the server count. A cancelled run advances only by
                    // what was fetched, so RecordNo 100 plus 7 fetched gives 107, and the next
                    // update resumes at record 107.
                    AppData.Settings.RecordNo = ret ? no : (AppData.Settings.RecordNo + rChange.Count);
                    AppData.Settings.RecordChangeNo = ret ? no : (AppData.Settings.RecordChangeNo + rChange.Count);
                    AppData.Settings.Save();
                    // The camera tracker is given the merged list as well, so it does not keep the
                    // list it held before the update.
                    AppData.AppCamTracker.CamRecords = AppData.CamRecords;
                    await CamRecord.Save(AppData.CamRecords);

                    AlertDialog.Builder alert1 = new AlertDialog.Builder(Context);
                    alert1.SetTitle("測速照相");
                    // Integer percentage of pending records fetched. For example, 5 of 20 gives
                    // 25%. With none pending the update is complete.
                    alert1.SetMessage("相機資料更新完成 " + (dNo == 0 ? 100 : (rChange.Count * 100) / dNo).ToString() + "%！感謝您的使用與支持！");
                    alert1.SetPositiveButton("OK", (r, t) => { });
                    alert1.Show();
                    // Recomputes the pending count from the saved RecordNo. Zero after a full run
                    // hides the badge, and a cancelled run leaves the remainder shown.
                    dNo = no - AppData.Settings.RecordNo;
                    tvUpdateBadge.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    tvUpdateBadge.Text = dNo.ToString();
                    tvUpdateBadge.Visibility = dNo == 0 ? ViewStates.Invisible : ViewStates.Visible;
                    // Counts above 99, or negative counts when the server reports fewer records
                    // than RecordNo, show as 99+ in a smaller 10sp font.
                    if (dNo > 99 || dNo < 0) {
                        tvUpdateBadge.Text = "99+";
                        tvUpdateBadge.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
                    }
                }
                else {
                    AlertDialog.Builder alert = new AlertDialog.Builder(Context);
                    alert.SetTitle("測速照相");
                    alert.SetMessage("相機無更新資料！感謝您的使用與支持！");
                    alert.SetPositiveButton("OK", (v, by) => { });
                    alert.Show();

                }
            };
            #endregion
            swKeepScreenOn = thisView.FindViewById<Switch>(Resource.Id.sw_keep_screen_on);
            swWakeupScreenAuto = thisView.FindViewById<Switch>(Resource.Id.sw_wakeup_screen_auto);
            swVoiceOpenClose = thisView.FindViewById<Switch>(Resource.Id.sw_voice_open_close);
            swVoiceAlarm = thisView.FindViewById<Switch>(Resource.Id.sw_voice_alarm);
            swVoiceOverSpeed = thisView.FindViewById<Switch>(Resource.Id.sw_voice_overspeed);
            swSoundAlarm = thisView.FindViewById<Switch>(Resource.Id.sw_sound_alarm);
            swAppCloseAuto = thisView.FindViewById<Switch>(Resource.Id.sw_app_close_auto);
            swClock = thisView.FindViewById<Switch>(Resource.Id.sw_clock);
            spnAppTimeout = thisView.FindViewById<Spinner>(Resource.Id.spn_app_timeout);
            // Adds a minutes suffix to each value; the positions stay aligned with AppTimeouts.
            var adapter = new ArrayAdapter<string>(Activity, Resource.Layout.spinner_item, AppTimeouts.Select(t => t + "  分鐘").ToArray());
            adapter.SetDropDownViewResource(Resource.Layout.spinner_item_dropdown);
            spnAppTimeout.Adapter = adapter;
            tvShareApp = thisView.FindViewById<TextView>(Resource.Id.tv_share_app);
            tvRateApp = thisView.FindViewById<TextView>(Resource.Id.tv_rate_app);
            tvOurApp = thisView.FindViewById<TextView>(Resource.Id.tv_our_app);
            tvUninstallApp = thisView.FindViewById<TextView>(Resource.Id.tv_uninstall_app);
            btnRecordVerify = thisView.FindViewById<Button>(Resource.Id.btn_record_verify);
            btnRecordVerify.Click += (s, e) => {
                // Launches FragmentVerify as its own activity through an intent, not as a fragment
                // inside this screen.
                StartActivity(new Android.Content.Intent(Activity, typeof(FragmentVerify)));
            };

            tvShareApp.Click += (s, e) => {
                // Builds a store listing address from this app's package name and passes it to the
                // Xamarin.Essentials share sheet; the returned task is not awaited.
                var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + Activity.PackageName);
                var message = new ShareTextRequest { Uri = uri.ToString(), Title = "測速照相" };
                Share.RequestAsync(message);
            };
            tvRateApp.Click += (s, e) => {
                StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + Activity.PackageName)));
            };
            tvOurApp.Click += (s, e) => {
                // Opens a store search for the publisher's other apps.
                StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://search?q=pub:Selvedex")));
            };
            tvUninstallApp.Click += (s, e) => {
                AlertDialog.Builder alert = new AlertDialog.Builder(Context);
                alert.SetTitle("解除安裝");
                alert.SetMessage("不喜歡我了～～ T_T");
                // The positive button only opens this app's store listing; it does not uninstall
                // anything itself.
                alert.SetPositiveButton("狠心分手", (f, n) => {
                    StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + Activity.PackageName)));
                });
                // Choosing to stay shows a thank-you dialog and changes no settings.
                alert.SetNegativeButton("繼續愛我", (p, r) => {
                    AlertDialog.Builder alert1 = new AlertDialog.Builder(Context);
                    alert1.SetTitle("繼續愛我");
                    alert1.SetMessage("感謝您的支持～～ *^.^*");
                    alert1.SetPositiveButton("不客氣", (b, d) => { });
                    alert1.Show();
                });
                alert.Show();
            };

            // Each switch starts from its saved setting, and OnStop writes the same fields back in
            // the same pairing.
            swKeepScreenOn.Checked = AppData.Settings.EnableScreenOnAlways;
            swWakeupScreenAuto.Checked = AppData.Settings.EnableScreenOnAuto;
            swVoiceOpenClose.Checked = AppData.Settings.EnableAlarmStart;
            swVoiceAlarm.Checked = AppData.Settings.EnableAlarmCam;
            swVoiceOverSpeed.Checked = AppData.Settings.EnableAlarmSpeed;
            swSoundAlarm.Checked = AppData.Settings.EnableAlarmSound;
            swAppCloseAuto.Checked = AppData.Settings.EnableAutoCloseApp;
            swClock.Checked = AppData.Settings.VisibleClock;
            // Maps minutes to a spinner index by truncation. 30 gives 3 - 0.1 = 2.9, which is
            // index 2 ("30"), and 10 gives 0.9, which is index 0. A stored 25 gives 2.4, which is
            // also index 2, so values between steps round up to the next ten.
            int nIdx = (int)((AppData.Settings.AutoCloseAppTime / 10d) - 0.1);
            spnAppTimeout.SetSelection(nIdx);

            // The badge stays hidden until the server count arrives, so in the meantime the update
            // button stays in its no-update branch.
            tvUpdateBadge.Visibility = ViewStates.Invisible;
            // ContinueWith runs off the UI thread, so the badge is updated inside RunOnUiThread.
            // The badge rules are the same as those applied after an update.
            AppData.CamDatabase.GetCamRecordNo().ContinueWith(t => {
                MainActivity.Current.RunOnUiThread(() => {
                    var dNo = t.Result - AppData.Settings.RecordNo;
                    tvUpdateBadge.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    tvUpdateBadge.Text = dNo.ToString();
                    tvUpdateBadge.Visibility = dNo == 0 ? ViewStates.Invisible : ViewStates.Visible;
                    if (dNo > 99 || dNo < 0) {
                        tvUpdateBadge.Text = "99+";
                        tvUpdateBadge.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
                    }
                });
            });

            return thisView;
        }

        public override void OnStop() {
            // Settings are copied back from the views only here, so changes made while the
            // fragment is showing are not saved until it stops.
            AppData.Settings.EnableScreenOnAlways = swKeepScreenOn.Checked;
            AppData.Settings.EnableScreenOnAuto = swWakeupScreenAuto.Checked;
            AppData.Settings.EnableAlarmStart = swVoiceOpenClose.Checked;
            AppData.Settings.EnableAlarmCam = swVoiceAlarm.Checked;
            AppData.Settings.EnableAlarmSpeed = swVoiceOverSpeed.Checked;
            AppData.Settings.EnableAlarmSound = swSoundAlarm.Checked;
            AppData.Settings.EnableAutoCloseApp = swAppCloseAuto.Checked;
            // Reverses the OnCreateView mapping: index 2 gives 2 * 10 + 10 = 30 minutes.
            AppData.Settings.AutoCloseAppTime = spnAppTimeout.SelectedItemPosition * 10 + 10;
            AppData.Settings.VisibleClock = swClock.Checked;
            AppData.Settings.Save();
            // Applies the saved keep-screen-on choice to the screen straight away.
            SpeedPowerManager.KeepScreenOn(AppData.Settings.EnableScreenOnAlways);
            base.OnStop();
        }

        public override void OnDestroy() {
            base.OnDestroy();
        }
        #endregion

    }
}
