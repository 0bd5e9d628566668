/*
 * Drives the example app through its floating-window background mode as a user would: tapping the
 * background button, answering the overlay permission dialog, dragging and tapping the overlay,
 * and tapping the notification. Each test sends one command script through Run or RunIn, then cuts
 * the printed output into one command's slice with Of or After and checks the lines added or
 * removed there. Passing the overlay=on device setting starts the run with the permission already
 * granted, so tapping the button floats at once with no dialog. Scripts without it have to go
 * through the dialog and the settings page first.
 */
using SpeedCam.Utility;
using Xunit;
using static SpeedCam.Tests.AppRun;

namespace SpeedCam.Tests
{
    public class BackgroundTests
    {
        /// <summary>
        /// Every script sends allow and then waits two seconds, so the app has had time to start
        /// before the scripted taps arrive.
        /// </summary>
        const string Started = "allow\nwait 2\n";

        [Fact]
        public void BackgroundButtonAsksForTheOverlayPermissionThenFloats()
        {
            // 確定 opens the system overlay settings page and overlay on grants the permission
            // there. Only after the return does the app go to the background with the overlay at
            // its default 0,0.
            var output = Run(Started + "tap btnBackgroundService\npress 確定\noverlay on\nreturn");
            Assert.Contains("+ dialog: 行動測速照相 | 此功能必須 [允許顯示在其他應用程式上層] | buttons: [確定] [取消]", Of(output, "tap"));
            Assert.Contains("page: android.settings.action.MANAGE_OVERLAY_PERMISSION package:com.speedcam.app (request 101)", Of(output, "press"));
            var back = Of(output, "return");
            Assert.Contains("+ activity: MainActivity (in background)", back);
            Assert.Contains("+ overlay at 0,0", back);
        }

        [Fact]
        public void CancellingTheOverlayDialogLeavesThingsAsTheyWere()
        {
            var output = Run(Started + "tap btnBackgroundService\npress 取消");
            // Cancelling only removes the dialog: no settings page, no activity change and no
            // overlay may show up in that command's output.
            var press = Of(output, "press");
            Assert.Contains("- dialog: 行動測速照相", press);
            Assert.DoesNotContain("page:", press);
            Assert.DoesNotContain("activity:", press);
            Assert.DoesNotContain("overlay", press);
        }

        [Fact]
        public void OverlayShowsSpeedThenFixedCameraThenIntervalZone()
        {
            var dir = NewDataDir();
            Seed(dir, new[]
            {
                new CamRecord { Latitude = "24.8", Longitude = "121.0", CamHeading = "0", limit = "60", CamType = CamType.Fixed, CamVerify = CamVerify.Verified, CamKey = "f" },
                new CamRecord { Latitude = "24.8025", Longitude = "121.0", CamHeading = "0", limit = "50", CamType = CamType.Interval, CamAlarmInterval = "200", CamVerify = CamVerify.Verified, CamKey = "i" },
            });
            // Worked trace: the start at 24.7972 is about 311 m south of the fixed camera, and 144
            // km/h covers 20 m per half-second fix. That makes 34 fixes about 660 m, which passes
            // the fixed camera and then the interval camera about 278 m beyond it.
            var output = RunIn(dir, Started + "tap btnBackgroundService\n" + DriveNorth(24.7972, 144, 34), "overlay=on");
            var drive = After(output, "fix");
            Assert.Contains("+   tvCurrentSpeed \"144\" background @drawable/shape_round_statebar\n", drive);
            int fix = drive.IndexOf("+   tvLimitSpeed \"60\"");
            Assert.True(fix > 0);
            Assert.Matches("\\+   tvAlarmDistance \"\\d+ M\"", drive.Substring(fix));
            // The yellow background marks the interval zone, so it must come after the fixed
            // camera's limit. The slice starts 200 characters earlier so lines printed just ahead
            // of the colour change still count.
            int zone = drive.IndexOf("background @drawable/shape_round_statebar_yellow");
            Assert.True(zone > fix);
            var inZone = drive.Substring(zone - 200);
            Assert.Contains("+   tvLimitSpeed \"50\"", inZone);
            Assert.Matches("\\+   tvAlarmTime \"0:\\d\\d\"", inZone);
        }

        [Fact]
        public void DraggedOverlayKeepsItsPlaceAndItsTapBringsTheAppBack()
        {
            var dir = NewDataDir();
            var output = RunIn(dir, Started + "tap btnBackgroundService\ndrag 30 40\ntap overlay", "overlay=on");
            Assert.Contains("+ overlay at 0,0", Of(output, "tap btnBackgroundService"));
            Assert.Contains("+ overlay at 30,40", Of(output, "drag"));
            var tap = Of(output, "tap overlay");
            Assert.Contains("+ activity: MainActivity\n", tap);
            Assert.Contains("- overlay at 30,40", tap);

            // A second run in the same data folder must float the overlay where it was dragged, so
            // the position has to be kept in that folder.
            output = RunIn(dir, Started + "tap btnBackgroundService");
            Assert.Contains("+ overlay at 30,40", Of(output, "tap btnBackgroundService"));
        }

        [Fact]
        public void TheFirstReturnAfterTheOverlaySettingsPageLeavesFloating()
        {
            // The notification tap after the settings-page round trip must bring MainActivity
            // back. A later fix then shows its speed in the main screen's view rather than the
            // overlay's.
            var output = Run(Started + "tap btnBackgroundService\npress 確定\noverlay on\nreturn\nnotification\nfix 23.5 120.5 72 0\nwait 2");
            var first = Of(output, "notification");
            Assert.Contains("+ activity: MainActivity\n", first);
            Assert.Contains("- overlay at 0,0", first);
            Assert.Contains("+   tv_speed_current_normal \"72\"", After(output, "fix"));
        }

        [Fact]
        public void NotificationTapBringsMainActivityBack()
        {
            var output = Run(Started + "tap btnBackgroundService\nnotification\nscreen", "overlay=on");
            var tap = Of(output, "notification");
            Assert.Contains("+ activity: MainActivity\n", tap);
            Assert.Contains("- overlay at 0,0", tap);
            // The screen command prints the current state, starting with the foreground activity.
            Assert.StartsWith("> screen\nactivity: MainActivity\n", Of(output, "screen"));
        }
    }
}
