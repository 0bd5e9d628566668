/*
 * Runs the launcher screen. It loads saved settings, asks for permissions, shows the speed
 * fragment and a banner ad, and starts or stops the GeoService that tracks position. Detection
 * starts only while StartDetect is 0, either from a permission result or from request code 995 in
 * OnActivityResult. Going to the background uses the AppData.MoveToBack delegate: it needs overlay
 * permission and then marks the float view as floating, and OnStart clears that flag when the app
 * returns. A light sensor tints the background, and earning a reward triggers loading the next
 * rewarded ad.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Gms.Ads.Hack;
using Android.Gms.Ads.Rewarded;
using Android.Graphics;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Java.Util;
using Newtonsoft.Json;
using SpeedCam.Fragments;
using SpeedCam.Utility;
using Xamarin.Essentials;
using static Android.Gms.Ads.AdView;
using static Xamarin.Essentials.Permissions;
using FileProvider = AndroidX.Core.Content.FileProvider;
using Object = Java.Lang.Object;

namespace SpeedCam
{
    [Activity(Label = "@string/app_name", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, ISensorEventListener, IOnUserEarnedRewardListener
    {
        /// <summary>
        /// Set in OnCreate to the newest instance; SpeedAdLoadCallback uses it as the context of
        /// the intent that opens RewardActivity.
        /// </summary>
        public static MainActivity Current;

        #region AD

        public AdView adView;
        
        /// <summary>
        /// Set to true by SpeedAdListner once the banner loads; nothing in this code sets it back
        /// to false.
        /// </summary>
        public bool IsAdLoaded;
        #endregion

        #region Field       

        /// <summary>
        /// All are requested together in OnCreate with request code 0, but the result handler
        /// checks only the two location permissions.
        /// </summary>
        private string[] SpeedCamPermissions =
        {
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.Internet,
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.AccessNetworkState,
            Manifest.Permission.WakeLock,
            Manifest.Permission.ForegroundService,
            Manifest.Permission.BindScreeningService,
            Manifest.Permission.SystemAlertWindow
        };

        /// <summary>
        /// One shared callback instance for every rewarded ad load started in OnUserEarnedReward.
        /// </summary>
        private SpeedAdLoadCallback SpeedAdLoadCallback = new SpeedAdLoadCallback();

        /// <summary>
        /// Starts at 0. Both start paths increment it, so GeoService starts and the start message
        /// is spoken only once. OnStart uses it to choose between AppData.Init and leaving float
        /// mode. OnBackPressed resets it on exit.
        /// </summary>
        private int StartDetect = 0;
 
        /// <summary>
        /// Stays 0: the overlay settings page's result 101 arrives after the OnStart of that
        /// return, so no later OnStart has to keep the float view shown.
        /// </summary>
        private int requestedCode = 0;

        #endregion

        #region UI
        
        private LinearLayout llAppBackground;

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
            // The saved settings are loaded before OnStart and FragmentSpeed first read them.
            AppData.Settings = AppSettings.Load();

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            // The answer arrives in OnRequestPermissionsResult, which is where detection actually
            // starts.
            ActivityCompat.RequestPermissions(this, SpeedCamPermissions, 0);

            llAppBackground = FindViewById<LinearLayout>(Resource.Id.llAppBackground);
            AppNavigation.SetupContent(this, Resource.Id.container);
            AppNavigation.Push(FragmentSpeed.Instance);

            adView = FindViewById<AdView>(Resource.Id.adView);

            MobileAds.Initialize(this.ApplicationContext);
            
            var adRequest = new AdRequest.Builder().Build();
            this.adView.LoadAd(adRequest);
            this.adView.Visibility = ViewStates.Visible;
            adView.AdListener = new SpeedAdListner(this);

            // Without overlay permission this only prompts through CheckOverlayPermission and
            // returns; once the user grants it on the settings page, OnActivityResult case 101
            // finishes the move.
            AppData.MoveToBack = () =>
            {
                CheckOverlayPermission();

                if (!Settings.CanDrawOverlays(this))
                {
                    return;
                }

                MoveTaskToBack(true);

                AppData.FloatViewState.IsFloat = true;
                AppData.FloatView?.UpdateVisible(AppData.FloatViewState);

            };

            AppData.CloseApp = () =>
            {
                StopListenPosition();
                if (AppData.Settings.EnableAlarmStart)
                {
                    TextToSpeech.SpeakAsync("偵測結束");
                }
                this.FinishAffinity();
            };

            var sensorManager = (SensorManager)GetSystemService(Context.SensorService);
            var light_sensor = sensorManager.GetDefaultSensor(SensorType.Light);

            sensorManager.RegisterListener(this, light_sensor, global::Android.Hardware.SensorDelay.Normal);
        }
       
        #region Light Sensor

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {

        }

        /// <summary>
        /// light_max caps both each raw reading and the smoothed value, and light starts at the
        /// cap, so the background starts at full tint.
        /// </summary>
        float light_max = 10;
        float light = 10;

        public void OnSensorChanged(SensorEvent e)
        {
            if (e?.Sensor?.Type == SensorType.Light)
            {
                // Exponential smoothing in which each reading, clamped to light_max, counts for
                // 20%. From light 10, a reading of 0 gives 8 and ratio 0.8, so r = (int)(0.8*204)
                // = 163, g = (int)(0.8*232) = 185 and b = (int)(0.8*255) = 204. Darker readings
                // move the color toward black.
                light = (light * 0.8f) + (Math.Min(e.Values[0], light_max) * 0.2f);
                light = Math.Min(light, light_max);

                float ratio = Math.Min(light / light_max, 1f);

                int r = (int)(ratio * (0xCC));
                int g = (int)(ratio * (0xE8));
                int b = (int)(ratio * 0xFF);

                llAppBackground.SetBackgroundColor(new Android.Graphics.Color(r, g, b));
       
            }
        }
        #endregion


        protected override void OnDestroy()
        {
            // The light listener registered in OnCreate is released with the activity.
            ((SensorManager)GetSystemService(Context.SensorService)).UnregisterListener(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Handles every request code, including 9 from CheckOverlayPermission, so detection starts
        /// from whichever result first finds both location permissions granted.
        /// </summary>
        public async override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if ((CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
              && (CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted))
            {
                // With location granted but GPS off, the activity finishes instead of starting
                // detection.
                if (!SpeedGPS.IsOpenGps())
                {
                    this.Finish();
                    return;
                }

                if (StartDetect == 0)
                {
                    StartDetect++;

                    StartListenPosition();


                    if (AppData.Settings.EnableAlarmStart)
                    {
                        await TextToSpeech.SpeakAsync("偵測啟動");
                    }
                }
            }
            else
            {
                // If location is not granted, only the fragment's notice is shown and detection
                // does not start.
                FragmentSpeed.Instance.tvLocationPermission.Visibility = ViewStates.Visible;
            }
        }

        protected async override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                // Result of the overlay settings page opened from CheckOverlayPermission;
                // resultCode is ignored and the current overlay state decides.
                case 101:
                    //如果使用者允許了
                    if (!Settings.CanDrawOverlays(this))
                    {
                        return;
                    }

                    MoveTaskToBack(true);

                    AppData.FloatViewState.IsFloat = true;
                    AppData.FloatView.UpdateVisible(AppData.FloatViewState);


                    break;
                // Same start logic as in OnRequestPermissionsResult, applied to request code 995.
                case 995:
                    if (!SpeedGPS.IsOpenGps())
                    {
                        this.Finish();
                        return;
                    }

                    if (StartDetect == 0)
                    {
                        StartDetect++;

                        StartListenPosition();


                        if (AppData.Settings.EnableAlarmStart)
                        {
                            await TextToSpeech.SpeakAsync("偵測啟動");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// CheckOverlayPermission
        /// </summary>
        public void CheckOverlayPermission()
        {
            //android 6之前的版本預設開啟的，如果發現沒有開啟請在應用設定中開啟此功能
            if (Settings.CanDrawOverlays(this))
            {
                return;
            }

            //先檢查該應用有木有用系統級別的警告窗口如果沒有，請求此權限
            if (CheckSelfPermission(Manifest.Permission.SystemAlertWindow) != Android.Content.PM.Permission.Granted)
            {
                // Requests SYSTEM_ALERT_WINDOW with code 9 and shows the dialog straight away; the
                // dialog's positive button is what leads to the settings page and to case 101.
                RequestPermissions(new string[] { Manifest.Permission.SystemAlertWindow }, 9);

                new AndroidX.AppCompat.App.AlertDialog.Builder(this)
                 .SetTitle("行動測速照相")
                 .SetMessage("此功能必須 [允許顯示在其他應用程式上層]")
                 .SetPositiveButton("確定", (s, e) =>
                 {
                     Intent intent = new Intent();
                     //為Intent設置Action、Category屬性      
                     intent.SetAction("android.settings.action.MANAGE_OVERLAY_PERMISSION");
                     //以Uri方式傳出包名，這樣就能到該App的詳細設定
                     //(其實到Application的通用詳細設定卻，而不是到詳細的overlay權限設定頁)
                     Android.Net.Uri packageUri = Android.Net.Uri.FromParts("package", ApplicationContext.PackageName, null);
                     intent.SetData(packageUri);
                     //開啟設定Intent，開啟成功後若返回有結果值，會執行OnActivityResult的第一個case，所以更改requestCode，
                     //讓switch走第一個case
                     StartActivityForResult(intent, 101);

                 })
                 .SetNegativeButton("取消", (s, e) =>
                 {

                 }).Show();
            }
        }

        /// <summary>
        /// Runs on the first start and again on every return to the foreground.
        /// </summary>
        protected async override void OnStart()
        {
            base.OnStart();

            if (!SpeedGPS.IsOpenGps())
            {
                AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                dialog.SetTitle("開啟 GPS");
                dialog.SetMessage("此應用程式需要開啟 GPS");
                dialog.SetPositiveButton("同意", (s, e) =>
                {
                    SpeedGPS.OpenGPS(this);
                });
                dialog.Show();
            }

            // GPS is checked again right after the dialog is shown, not after the user answers, so
            // with GPS still off the rest is skipped on this start.
            if (SpeedGPS.IsOpenGps())
            {
                if (AppData.Settings.EnableScreenOnAlways)
                {
                    Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }

                // Before detection starts, AppData is initialised. After that, returning to the
                // foreground leaves floating mode. The return from the overlay settings page
                // starts floating only after this, in OnActivityResult.
                if (StartDetect == 0)
                {
                    AppData.Init();
                }
                else
                {
                    if (AppData.FloatViewState?.IsFloat == true && requestedCode == 0)
                    {
                        AppData.FloatViewState.IsFloat = false;
                        AppData.FloatView?.UpdateVisible(AppData.FloatViewState);
                    }

                    requestedCode = 0;
                }
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override void OnBackPressed()
        {
            // With only the root fragment left, Back asks whether to quit; otherwise it just pops
            // one fragment.
            if (AppNavigation.FragmentCount == 1)
            {
                AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                dialog.SetTitle("結束應用程式");
                dialog.SetMessage("是否確定結束應用程式？");
                dialog.SetPositiveButton("是", (s, e) =>
                {
                    // Before closing every activity in the task, this ends the tracker, resets the
                    // detection guard, stops GeoService and optionally announces the end by
                    // speech.
                    AppData.IsAllowHidden = true;

                    AppData.AppCamTracker?.Terminate();

                    StartDetect = 0;

                    StopListenPosition();

                    if (AppData.Settings.EnableAlarmStart)
                    {
                        TextToSpeech.SpeakAsync("偵測結束");
                    }

                    this.FinishAffinity();

                    base.OnBackPressed();
                });

                dialog.SetNegativeButton("否", (s, e) =>
                {
                });
                dialog.Show();



            }
            else
            {
                AppNavigation.Pop();
            }
        }

        public void StartListenPosition()
        {
            var intent = new Intent(this, typeof(GeoService));
            intent.SetAction("android.intent.action.VIEW");

            // From API 26 the system requires a service started with StartForegroundService to
            // call StartForeground soon after starting.
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                this.StartForegroundService(intent);
            }
            else
            {
                this.StartService(intent);
            }
        }

        public void StopListenPosition()
        {
            var intent = new Intent(this, typeof(GeoService));
            StopService(intent);
        }

        public override void OnAttachedToWindow()
        {
            // Lets this window show over the lock screen and dismiss a non-secure keyguard.
            this.Window.AddFlags(WindowManagerFlags.ShowWhenLocked
                | WindowManagerFlags.DismissKeyguard);
        }

        /// <summary>
        /// Drops the used ad and starts loading the next one at once, so AppData.RewardAd stays
        /// null until SpeedAdLoadCallback sets it again; then the app moves to the background.
        /// </summary>
        public void OnUserEarnedReward(IRewardItem p0)
        {
            AppData.RewardAd = null;
            var adRequest = new AdRequest.Builder().Build();
            Android.Gms.Ads.Hack.RewardedAd.Load(this, "YOUR_REWARDED_AD_UNIT_ID", adRequest, SpeedAdLoadCallback);

            AppData.IsAllowHidden = true;
            MoveTaskToBack(true);
        }
    }

    /// <summary>
    /// Banner ad listener that holds the activity only to set IsAdLoaded.
    /// </summary>
    public class SpeedAdListner : AdListener
    {
        public MainActivity _Activity;
        public SpeedAdListner(MainActivity activity)
        {
            _Activity = activity;
        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();

            if (_Activity == null)
                return;

            _Activity.IsAdLoaded = true;
        }

        public override void OnAdClicked()
        {
            base.OnAdClicked();

            // The click time is saved right away, so it outlasts a restart.
            AppData.Settings.AdClickTime = DateTime.Now;
            AppData.Settings.Save();
        }


    }

    public class SpeedAdLoadCallback : Android.Gms.Ads.Hack.RewardedAdLoadCallback
    {
        /// <summary>
        /// Keeps the loaded ad for later showing. If AppData.IsRewardReload asked for a reload, the
        /// flag is cleared and RewardActivity is opened through a PendingIntent built on
        /// MainActivity.Current.
        /// </summary>
        public override void OnRewardedAdLoaded(Android.Gms.Ads.Rewarded.RewardedAd rewardedAd)
        {
            AppData.RewardAd = rewardedAd;
            base.OnRewardedAdLoaded(rewardedAd);

            rewardedAd.SetImmersiveMode(true);

            if (AppData.IsRewardReload == true)
            {
                AppData.IsRewardReload = false;

                Intent launchIntent = new Intent(MainActivity.Current, typeof(RewardActivity));
                launchIntent.SetFlags(ActivityFlags.SingleTop);
                launchIntent.SetAction(Intent.ActionView);
                // From API 31 a PendingIntent must state its mutability; earlier versions get no
                // flag.
                PendingIntentFlags flags = global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Mutable : 0;
                PendingIntent pendingIntent = PendingIntent.GetActivity(global::Android.App.Application.Context, 0, launchIntent, flags);
                pendingIntent.Send();
            }
        }

        public override void OnAdFailedToLoad(LoadAdError p0)
        {
            base.OnAdFailedToLoad(p0);
        }
    }
}
