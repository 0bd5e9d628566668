/*
 * User settings and last known state, stored as one JSON string under the Preferences key
 * AppSettings. Load returns defaults when the key is missing or the JSON fails to parse; fields
 * absent from stored JSON keep their initializer values, since Json.NET sets only the members
 * present. Both Save methods write to that same key.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace SpeedCam.Utility
{
    public class AppSettings
    {
        public double GPSLatitudeLastVerify = 24.793879;
        public double GPSLongitudeLastVerify = 121.000418;
        public double HeadingLastVerify = 0;
        public int FloatViewX = 0;
        public int FloatViewY = 0;
        public int RecordNo = 642;
        public int RecordChangeNo = 642;
        public int FeedbackNo = 0;
        public int DataGovTwChangeNo = 0;
        public bool EnableScreenOnAlways = false;
        /// <summary>
        /// The tracker reads this on every alert to decide whether to turn the screen on.
        /// </summary>
        public bool EnableScreenOnAuto = true;
        public bool EnableAlarmStart = true;
        public bool EnableAlarmCam = true;
        public bool EnableAlarmSpeed = true;
        public bool EnableAlarmSound = true;
        public bool EnableDistanceExtrapolation = true;
        public bool VisibleClock = true;
        public bool EnableAutoCloseApp = true;
        /// <summary>
        /// In minutes; the tracker compares idle seconds against this value times 60.
        /// </summary>
        public double AutoCloseAppTime = 10;
        /// <summary>
        /// Defaults to eight days before the object is created; Load replaces it with the stored
        /// value when one exists.
        /// </summary>
        public DateTime AdClickTime = DateTime.Now.AddDays(-8);
        public CamFeedback CamFeedback = null;

        // Verifying, Review, Verified
        public bool CamRecordToggled = true;
        public bool CamVerifyingToggled = true;
        public bool CamReviewedToggled = true;
        public bool CamVerifiedToggled = true;

        public static AppSettings Load()
        {
            AppSettings appSettings = new AppSettings();
            if (AppAssets.ContainsKey("AppSettings"))
            {
                string text = AppAssets.ReadText("AppSettings");
                try
                {
                    appSettings = JsonConvert.DeserializeObject<AppSettings>(text);
                }
                catch
                {

                }
            }
            return appSettings;
        }

        public static void Save(AppSettings settings)
        {
            string text = JsonConvert.SerializeObject(settings);
            AppAssets.WriteText("AppSettings", text);
        }

        public void Save()
        {
            string text = JsonConvert.SerializeObject(this);
            AppAssets.WriteText("AppSettings", text);
        }
    }
}
