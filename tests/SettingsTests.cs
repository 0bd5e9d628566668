/*
 * Drives the main screen and the settings page from a started app. It checks that saved settings
 * are loaded and saved, and it runs the camera data update with its badge, progress and cancel. It
 * also covers the share and store links, the uninstall and exit dialogs, light tinting, and saved
 * settings applied from the first screen. Database lays out a change log in the nested numbering
 * the update reads, and Change supplies its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpeedCam.Utility;
using Xunit;
using static SpeedCam.Tests.AppRun;

namespace SpeedCam.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Grants location and waits two seconds so detection has started before the script goes
        /// on.
        /// </summary>
        const string Started = "allow\nwait 2\n";

        [Fact]
        public void SettingsStartFromTheSavedOnesAndAreSavedWhenThePageStops()
        {
            var dir = NewDataDir();
            // The seeded 40-minute timeout shows as spinner entry 3. Picking entry 1 is expected
            // to save 20.0 once back leaves the page.
            Seed(dir, new CamRecord[0], new { EnableAlarmCam = false, EnableAlarmSound = true, AutoCloseAppTime = 40.0 });
            var output = RunIn(dir, Started + "tap btnSetting\ncheck sw_voice_alarm on\ncheck sw_keep_screen_on on\npick spn_app_timeout 1\nback");
            var page = Of(output, "tap btnSetting");
            Assert.Contains("+   sw_voice_alarm \"相機語音警示\" off", page);
            Assert.Contains("+   sw_sound_alarm \"音效警示\" on", page);
            Assert.Contains("+   spn_app_timeout \"40  分鐘\" (3)", page);
            // Joins the added lines of the settings page and checks the speed display is not among
            // them; it reappears only after back.
            Assert.DoesNotContain("tv_speed_current_normal", page.Split("\n").Where(l => l.StartsWith("+")).Aggregate("", (a, b) => a + b));
            var back = Of(output, "back");
            Assert.Contains("+   tv_speed_current_normal \"- -\"", back);
            Assert.Contains("+ screen on, kept on", back);
            var saved = SavedSettings(dir);
            Assert.True((bool)saved["EnableAlarmCam"]);
            Assert.True((bool)saved["EnableAlarmSound"]);
            Assert.True((bool)saved["EnableScreenOnAlways"]);
            Assert.Equal(20.0, (double)saved["AutoCloseAppTime"]);
        }

        static object Change(string key, string action, string verify = CamVerify.Verified) => new
        {
            Address = "A" + key, limit = "60", Latitude = "24.8", Longitude = "121.0", CamHeading = "0",
            CamType = CamType.Fixed, CamVerify = verify, CamAction = action, CamKey = key,
        };

        /// <summary>A database whose counters stand at 642 + the number of changes, numbered from 642.</summary>
        static object Database(params object[] changes)
        {
            // Changes are grouped three levels deep: "0" + hundreds, "0" + tens digit, then "0" +
            // the number. Change 642 lands at 06/04/0642 and change 700 at 07/00/0700.
            var data = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
            for (int i = 0; i < changes.Length; i++)
            {
                int n = 642 + i;
                // An existing group is reused, and a new one is created on first use of that
                // hundreds value.
                var l1 = data.TryGetValue("0" + n / 100, out var a) ? a : data["0" + n / 100] = new Dictionary<string, Dictionary<string, object>>();
                var l2 = l1.TryGetValue("0" + n % 100 / 10, out var b) ? b : l1["0" + n % 100 / 10] = new Dictionary<string, object>();
                l2["0" + n] = changes[i];
            }
            // Both counters end at 642 plus the count. Three changes give 645, the RecordNo the
            // update test expects to be saved.
            int no = 642 + changes.Length;
            return new { SpeedCam = new { CamRecords = new { CamRecordNo = no }, CamRecordChanges = new { CamRecordChangeNo = no, Data = data } } };
        }

        [Fact]
        public void UpdateFetchesTheChangesMergesAndSavesThem()
        {
            var dir = NewDataDir();
            // k1 is added and then deleted, so only k2 survives, and its action is cleared to
            // Empty.
            SeedDatabase(dir, Database(Change("k1", CamAction.Add), Change("k2", CamAction.Add), Change("k1", CamAction.Delete)));
            var output = RunIn(dir, Started + "tap btnSetting\ntap btn_update_data\npress OK\ntap btn_update_data");
            Assert.Contains("+   tvUpdateBadge \"3\"", Of(output, "tap btnSetting"));
            var update = Of(output, "tap btn_update_data");
            Assert.Contains("+ dialog: 測速照相 | 相機資料更新完成 100%！感謝您的使用與支持！ | buttons: [OK]", update);
            Assert.Contains("-   tvUpdateBadge \"3\"", update);
            // A second update finds nothing newer than the saved RecordNo.
            Assert.Contains("+ dialog: 測速照相 | 相機無更新資料！感謝您的使用與支持！", Of(output, "tap btn_update_data", 2));
            var saved = AppList(dir);
            Assert.Equal("k2", Assert.Single(saved).CamKey);
            Assert.Equal(CamAction.Empty, saved[0].CamAction);
            Assert.Equal(645, (int)SavedSettings(dir)["RecordNo"]);
        }

        [Fact]
        public void CancelledUpdateKeepsWhatCameAndResumesThere()
        {
            var dir = NewDataDir();
            // 300 changes show the badge as 99+ and keep the update running long enough to be
            // cancelled.
            SeedDatabase(dir, Database(Enumerable.Range(0, 300).Select(i => Change("k" + i, CamAction.Add)).ToArray()));
            var output = RunIn(dir, Started + "tap btnSetting\ntap btn_update_data\ntap btn_update_data\npress 取消");
            Assert.Contains("+   tvUpdateBadge \"99+\"", Of(output, "tap btnSetting"));
            Assert.Contains("+ dialog: 測速照相 - 資料更新 | 更新進度： | buttons: [取消] | progress", Of(output, "tap btn_update_data"));
            // While the progress dialog is up, taps on the screen beneath it are blocked.
            Assert.Contains("blocked: the dialog 測速照相 - 資料更新 covers the screen", Of(output, "tap btn_update_data", 2));
            Assert.Matches("相機資料更新完成 [1-9]?\\d%", Of(output, "press"));
            Assert.Equal(1, Count(output, "相機資料更新完成"));
            // RecordNo minus 642 is the number of changes fetched. Every key is distinct, so it
            // also equals the number of saved records.
            int fetched = (int)SavedSettings(dir)["RecordNo"] - 642;
            Assert.InRange(fetched, 1, 299);
            var saved = AppList(dir);
            Assert.Equal(fetched, saved.Count);

            // A new run resumes from the saved RecordNo and ends with all 300 keys.
            output = RunIn(dir, Started + "tap btnSetting\ntap btn_update_data\nwait 8");
            Assert.Contains("相機資料更新完成 100%", output);
            saved = AppList(dir);
            Assert.Equal(300, saved.Select(r => r.CamKey).Distinct().Count());
        }

        [Fact]
        public void LinksOpenTheSharePageAndStorePages()
        {
            var output = Run(Started + "tap btnSetting\ntap tv_share_app\nreturn\ntap tv_rate_app\nreturn\ntap tv_our_app\nreturn");
            Assert.Contains("page: share: 測速照相 https://play.google.com/store/apps/details?id=com.speedcam.app", Of(output, "tap tv_share_app"));
            Assert.Contains("page: android.intent.action.VIEW market://details?id=com.speedcam.app", Of(output, "tap tv_rate_app"));
            Assert.Contains("page: android.intent.action.VIEW market://search?q=pub:", Of(output, "tap tv_our_app"));
            // After the third return the main activity is shown again.
            Assert.Contains("+ activity: MainActivity\n", Of(output, "return", 3));
        }

        [Fact]
        public void UninstallDialogEitherThanksOrOpensTheStorePage()
        {
            var output = Run(Started + "tap btnSetting\ntap tv_uninstall_app\npress 繼續愛我\npress 不客氣\ntap tv_uninstall_app\npress 狠心分手");
            Assert.Contains("+ dialog: 解除安裝 | 不喜歡我了～～ T_T | buttons: [狠心分手] [繼續愛我]", Of(output, "tap tv_uninstall_app"));
            Assert.Contains("+ dialog: 繼續愛我 | 感謝您的支持～～ *^.^* | buttons: [不客氣]", Of(output, "press 繼續愛我"));
            Assert.Contains("page: android.intent.action.VIEW market://details?id=com.speedcam.app", Of(output, "press 狠心分手"));
        }

        [Fact]
        public void BackAsksBeforeClosingTheApp()
        {
            // 否 keeps the app open. 是 speaks, closes the app and removes the notification.
            var output = Run(Started + "back\npress 否\nback\npress 是");
            Assert.Contains("+ dialog: 結束應用程式 | 是否確定結束應用程式？ | buttons: [是] [否]", Of(output, "back"));
            Assert.DoesNotContain("app: closed", Of(output, "press 否"));
            var yes = Of(output, "press 是");
            Assert.Contains("speak: 偵測結束", yes);
            Assert.Contains("app: closed", yes);
            Assert.Contains("- notification: 測速照相", yes);
        }

        [Fact]
        public void LightReadingsTintTheBackground()
        {
            // The same reading of 0 given twice yields two different tints, so the colour depends
            // on more than the latest reading.
            var output = Run("light 0\nlight 0");
            Assert.Contains("+   llAppBackground background #A3B9CC", Of(output, "light"));
            Assert.Contains("+   llAppBackground background #8294A3", Of(output, "light", 2));
        }

        [Fact]
        public void SavedSettingsApplyFromTheFirstScreenAndAdClickTimeDecidesWhetherTheButtonsStartEnabled()
        {
            var dir = NewDataDir();
            // An ad click three days old lets the buttons start enabled. Tapping the ad then saves
            // the current time, so the next run starts with btnSetting disabled until the
            // two-second wait enables it.
            Seed(dir, new CamRecord[0], new { AdClickTime = DateTime.Now.AddDays(-3), EnableScreenOnAlways = true, VisibleClock = false });
            var output = RunIn(dir, "screen\nwait 1.5\nallow\ntap adView");
            Assert.Contains("  btnSetting \"設定\"\n", Of(output, "screen"));
            Assert.Contains("screen on, kept on", Of(output, "screen"));
            Assert.DoesNotContain("tvClock", Of(output, "screen"));
            Assert.Contains("+   adView (ad loaded)", Of(output, "wait"));
            Assert.True((DateTime.Now - (DateTime)SavedSettings(dir)["AdClickTime"]).TotalMinutes < 1);

            output = RunIn(dir, "screen\nwait 2");
            Assert.Contains("  btnSetting \"設定\" disabled", Of(output, "screen"));
            Assert.Contains("+   btnSetting \"設定\"\n", Of(output, "wait"));
        }
    }
}
