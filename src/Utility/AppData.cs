/*
 * Holds app-wide shared state as static fields: settings, the floating view and its state, the
 * location service, camera records and feedback, the camera tracker and the rewarded ad with its
 * flags. Init loads the persisted settings, camera data and records, then creates and starts the
 * tracker.
 */
using SpeedCam;
using System;
using System.Collections.Generic;

namespace SpeedCam.Utility
{
    public static class AppData
    {
        public static AppSettings Settings = new AppSettings();
        public static Action MoveToBack = null;
        public static Action CloseApp = null;
        public static SCFloatView FloatView = null;
        public static SCFloatViewState FloatViewState = new SCFloatViewState();
        public static GeoService GeoService = null;
        public static CamData CamData = new CamData();
        public static CamFeedback CamFeedback = null;
        public static CamDatabase CamDatabase = new CamDatabase(null);
        public static List<CamRecord> CamRecords = new List<CamRecord>();
        public static List<CamRecord> CamFeedbacks = null;
        public static CamRecord SelectedCamRecord = null;
        public static CamRecord SelectedCamFeedback = null;
        public static AppCamTracker AppCamTracker = null;
        public static double StartupTime = 0;
        public static bool IsXamarinForms = true;
        public static bool IsAllowHidden = false;
        public static bool IsRewardNeeded = false;
        public static bool IsRewardReload = false;

        public static Android.Gms.Ads.Rewarded.RewardedAd RewardAd = null;

        public static void Init()
        {
            AppData.Settings = Utility.AppSettings.Load();
            AppData.CamData = SpeedCam.Utility.CamData.Load();
            // Records are loaded before the tracker is initialised because AppCamTracker.Init
            // hands AppData.CamRecords to both of its trackers.
            AppData.CamRecords = CamRecord.Load();
            AppData.AppCamTracker = new AppCamTracker();
            // The callback ignores its argument, so every call turns the screen on.
            AppData.AppCamTracker.CommandTurnScreenOnOff = (b) =>
            {
                SpeedPowerManager.ScreenTurnOn();
            };
            AppData.AppCamTracker.Init();
        }
    }
}
