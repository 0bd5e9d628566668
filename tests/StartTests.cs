/*
 * Checks startup around the location permission and the GPS switch, passing gps=off to Run where
 * the device starts with location off. Granting the permission starts detection with speech and a
 * notification. Denying shows a notice whose tap opens the app settings and closes the app. With
 * GPS off, the app first asks to turn it on and closes if it stays off.
 */
using System.Text.RegularExpressions;
using Xunit;
using static SpeedCam.Tests.AppRun;

namespace SpeedCam.Tests
{
    public class StartTests
    {
        [Fact]
        public void AllowingLocationStartsDetection()
        {
            var output = Run("screen\nallow\nwait 5\nscreen");
            Assert.Contains("permission request 0:", Of(output, "screen"));
            Assert.Contains("speak: 偵測啟動", Of(output, "allow"));
            var screen = Of(output, "screen", 2);
            Assert.Contains("notification: 測速照相 | 偵測中", screen);
            Assert.Matches(new Regex("tvClock \"\\d{1,2}[: ]\\d\\d\""), screen);
            Assert.Contains("tv_speed_current_normal \"- -\"", screen);
            Assert.Contains("btnSetting \"設定\"\n", screen);
            Assert.Contains("btnBackgroundService \"背景執行\"\n", screen);
            Assert.Contains("btnShare \"分享\"\n", screen);
        }

        [Fact]
        public void WithLocationOffThePermissionIsAnsweredFirstThenTheGpsPageStartsDetectionOnce()
        {
            // The first 同意 is blocked by the permission request. After deny, 同意 opens the location
            // settings, and turning GPS on and returning starts detection exactly once.
            var output = Run("press 同意\ndeny\npress 同意\ngps on\nreturn\nwait 1", "gps=off");
            Assert.Contains("dialog: 開啟 GPS | 此應用程式需要開啟 GPS | buttons: [同意]", output.Substring(0, output.IndexOf("> ")));
            Assert.Contains("blocked: the permission request covers the screen", Of(output, "press"));
            Assert.Contains("+   tvLocationPermission", Of(output, "deny"));
            Assert.Contains("page: android.settings.LOCATION_SOURCE_SETTINGS (request 995)", Of(output, "press", 2));
            Assert.Contains("speak: 偵測啟動", Of(output, "return"));
            Assert.Equal(1, Count(output, "speak: 偵測啟動"));
            Assert.Contains("notification: 測速照相", output);
        }

        [Fact]
        public void WithLocationStillOffAnsweringThePermissionOrReturningFromTheGpsPageClosesTheApp()
        {
            var output = Run("allow", "gps=off");
            Assert.Contains("app: closed", Of(output, "allow"));
            // Returning from the GPS page with location still off closes the app without speaking
            // or showing a notification.
            var back = Run("deny\npress 同意\nreturn", "gps=off");
            Assert.Contains("app: closed", Of(back, "return"));
            Assert.All(new[] { output, back }, o => Assert.DoesNotContain("speak: 偵測啟動", o));
            Assert.All(new[] { output, back }, o => Assert.DoesNotContain("notification:", o));
        }

        [Fact]
        public void DenyingShowsTheNoticeWhoseTapOpensTheAppSettings()
        {
            var output = Run("deny\ntap tvLocationPermission");
            Assert.Contains("+   tvLocationPermission", Of(output, "deny"));
            var tap = Of(output, "tap");
            Assert.Contains("page: android.settings.APPLICATION_DETAILS_SETTINGS package:com.speedcam.app (request 99)", tap);
            Assert.Contains("app: closed", tap);
            Assert.DoesNotContain("speak:", output);
        }
    }
}
