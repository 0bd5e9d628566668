/*
 * Runs the whole example app over scripted GPS fixes and checks the speech, sound, view text and
 * notification lines it prints. Camera builds one verified northbound camera at 24.8, 121.0. Most
 * tests seed it into a fresh data folder before the run, so the app reads it at start. DriveNorth
 * supplies the fixes, and After or Of picks out the part of the output to check.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SpeedCam.Utility;
using Xunit;
using static SpeedCam.Tests.AppRun;

namespace SpeedCam.Tests
{
    public class DrivingTests
    {
        static CamRecord Camera(string type, string limit, string interval = null) => new CamRecord
        {
            Address = "光復路", limit = limit, direct = "南向北", Latitude = "24.8", Longitude = "121.0", CamHeading = "0",
            CamType = type, CamVerify = CamVerify.Verified, CamAction = CamAction.Empty, CamKey = "k1", CamAlarmInterval = interval,
        };

        [Fact]
        public void EachFixShowsTheSpeed()
        {
            var output = Run("allow\nfix 24.7 121.0 50 0\nwait 1.5");
            var fix = After(output, "fix");
            Assert.Contains("+   tv_speed_current_normal \"50\"", fix);
            Assert.Contains("+ notification: 測速照相 | 速度 50 km/h", fix);
        }

        [Fact]
        public void FixedCameraAheadIsAnnouncedCountedDownAndPassed()
        {
            var dir = NewDataDir();
            Seed(dir, new[] { Camera(CamType.Fixed, "60") });
            // Worked trace: 24.7970 is about 334 m south of the camera. 108 km/h covers 15 m per
            // fix, so 28 fixes go about 405 m and end past it, above the 60 limit the whole way.
            var output = RunIn(dir, "allow\nwait 1\n" + DriveNorth(24.7970, 108, 28));
            var drive = After(output, "fix");
            string[] said = { "sound: CamComeIn", "speak: 前方有測速照相，限速60公里", "speak: 已超速", "sound: CamUrgency", "sound: CamLeave", "speak: 通過" };
            var at = said.Select(s => drive.IndexOf(s)).ToArray();
            Assert.All(at, i => Assert.True(i >= 0));
            // The come-in sound must come before the urgency sound, and that before the leave
            // sound.
            Assert.True(at[0] < at[3] && at[3] < at[4], string.Join(",", at));
            Assert.Contains("+   tv_fix_speed_limit \"60\"", drive);
            var distances = Regex.Matches(drive, "\\+   tv_alarm_distance \"(\\d+) M\"").Select(m => int.Parse(m.Groups[1].Value)).ToList();
            // The countdown must start beyond 200 m and end under 60 m, with more than five
            // readings.
            Assert.True(distances.Count > 5 && distances[0] > 200 && distances.Last() < 60, string.Join(",", distances));
            Assert.True(drive.LastIndexOf("+   tv_speed_current_normal \"108\"") > drive.IndexOf("+   tv_fix_speed_limit"));
        }

        [Fact]
        public void IntervalZoneShowsLimitAverageDistanceAndTimeThenLeaves()
        {
            var dir = NewDataDir();
            Seed(dir, new[] { Camera(CamType.Interval, "60", "300") });
            // Starting about 133 m south, 34 fixes of 15 m carry the car past the 300 m zone that
            // starts at the camera.
            var output = RunIn(dir, "allow\nwait 1\n" + DriveNorth(24.7988, 108, 34));
            var drive = After(output, "fix");
            Assert.Contains("speak: 前方有區間測速，限速60公里", drive);
            Assert.Contains("+   tv_int_speed_limit \"60\"", drive);
            // 300 m at 60 km/h leaves 18 s, shown as m:ss and counting down.
            Assert.Contains("+   tv_int_alarm_time \"0:18\"", drive);
            Assert.Contains("+   tv_int_alarm_time \"0:10\"", drive);
            // The average starts high (little time in the zone) and falls to the pace the fixes really
            // came at, which a busy machine stretches a little past every half second.
            var averages = Regex.Matches(drive, "\\+   tv_int_speed_avg \"(\\d+)\"").Select(m => long.Parse(m.Groups[1].Value)).ToList();
            Assert.Contains(averages, a => a >= 60 && a <= 130);
            Assert.Contains("+   tv_int_alarm_distance \"0 M\"", drive);
            int end = drive.IndexOf("+   tv_int_alarm_distance \"0 M\"");
            Assert.Contains("sound: CamLeave", drive.Substring(end));
            Assert.Contains("+   tv_speed_current_normal \"108\"", drive.Substring(end));
        }

        [Fact]
        public void AnAlertWakesTheScreen()
        {
            var dir = NewDataDir();
            Seed(dir, new[] { Camera(CamType.Fixed, "60") });
            // Worked trace: 24.7975 is about 278 m south. At 72 km/h the car's 18 s cap is 360 m
            // and the limit's is 300 m, so one fix is inside the smaller cap and must both alert
            // and turn the screen on.
            var output = RunIn(dir, "allow\nwait 1\npower off\nfix 24.7975 121.0 72 0\nwait 1");
            Assert.Contains("+ screen off", Of(output, "power off"));
            var fix = Of(output, "fix");
            Assert.Contains("sound: CamComeIn", fix);
            Assert.Contains("+ screen on", fix);
        }

        [Fact]
        public void IdleCarClosesTheAppAfterTheSetTime()
        {
            var dir = NewDataDir();
            Seed(dir, new CamRecord[0], new { AutoCloseAppTime = 0.05 });
            // With this small AutoCloseAppTime, the app must announce the end, close and remove
            // its notification within the 5 s wait.
            var output = RunIn(dir, "allow\nfix 24.79 121.0 10 0\nwait 5");
            var wait = Of(output, "wait");
            Assert.Contains("speak: 偵測結束", wait);
            Assert.Contains("app: closed", wait);
            Assert.Contains("- notification:", wait);
        }
    }
}
