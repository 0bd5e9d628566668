/*
 * Tests CamTracker on its own, with no app running, by feeding it positions northward along
 * longitude 121.0 through CarPosition. Trip wires the come-in, goal and leave callbacks to an
 * event list, and records how far south of the camera the come-in fired. The tests check the
 * distance at which a fixed camera is first found and which records are ignored by type,
 * verification, action, heading or side offset. They also check the order of goal and leave,
 * letting go with StopCurrentTracking, and how direction words stand in for a missing heading.
 */
using System.Collections.Generic;
using Android.Locations;
using SpeedCam.Utility;
using Xunit;

namespace SpeedCam.Tests
{
    /// <summary>The fixed-camera tracker's rules: which camera it finds, and when it lets go.</summary>
    public class CamTrackerTests
    {
        /// <summary>
        /// Degrees of latitude per metre, taking 111195 m per degree, the same factor DriveNorth
        /// uses.
        /// </summary>
        const double Metre = 1 / 111195.0;

        static CamRecord Camera(string heading = "0", string limit = "60", string type = CamType.Fixed,
            string verify = CamVerify.Verified, string action = CamAction.Empty, string direct = "", double lon = 121.0) => new CamRecord
            {
                Latitude = "24.8", Longitude = lon.ToString(System.Globalization.CultureInfo.InvariantCulture), CamHeading = heading, limit = limit,
                CamType = type, CamVerify = verify, CamAction = action, direct = direct, CamKey = "k",
            };

        class Trip
        {
            public readonly CamTracker Tracker = new CamTracker { TrackCamType = CamType.Fixed };
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// Metres south of the camera where the come-in fired, or -1 if it never did.
            /// </summary>
            public double ComeInDistance = -1;

            public Trip(params CamRecord[] cams)
            {
                Tracker.CamRecords = new List<CamRecord>(cams);
                Tracker.OnCamComeIn = (r, p) => { Events.Add("in"); ComeInDistance = (24.8 - p.Latitude) / Metre; };
                Tracker.OnCamGoal = (r, p) => Events.Add("goal");
                Tracker.OnCamLeave = (r, p) => Events.Add("leave");
            }

            /// <summary>Drives north along longitude 121.0 from metres before the camera's latitude to metres past it.</summary>
            public Trip Drive(double metresSouth, double metresNorth, double speed, double step = 10)
            {
                // Sets a position every step metres from metresSouth south of 24.8 to metresNorth
                // north of it. A negative metresNorth stops short of the camera, so Drive(600,
                // -50, …) ends 50 m before it.
                for (double d = -metresSouth; d <= metresNorth; d += step)
                    Tracker.CarPosition = new Location("gps") { Latitude = 24.8 + d * Metre, Longitude = 121.0, Speed = (float)speed };
                return this;
            }
        }

        /// <summary>
        /// Worked caps: 60 km/h is about 16.7 m/s, or 300 m in 18 s, which is smaller than 20 m/s ×
        /// 18 s = 360 m. At 10 m/s the car gives 180 m, and 20 km/h gives 100 m. The range allows
        /// for the 10 m gap between positions.
        /// </summary>
        [Theory]
        [InlineData("60", 20, 300)]  // the limit's cap: 60 km/h for 18 s
        [InlineData("60", 10, 180)]  // the car's cap: 10 m/s for 18 s
        [InlineData("20", 30, 100)]  // 20 km/h for 18 s
        public void CameraIsFoundWithinTheSmallerOfTheTwoDistanceCaps(string limit, double speed, double cap)
        {
            var trip = new Trip(Camera(limit: limit)).Drive(600, -50, speed);
            Assert.Equal(new[] { "in" }, trip.Events);
            Assert.InRange(trip.ComeInDistance, cap - 15, cap + 1);
        }

        [Theory]
        [InlineData(CamType.Interval, CamVerify.Verified, CamAction.Empty)]
        [InlineData(CamType.Fixed, CamVerify.Unverified, CamAction.Empty)]
        [InlineData(CamType.Fixed, CamVerify.Reviewed, CamAction.Empty)]
        [InlineData(CamType.Fixed, CamVerify.Verified, CamAction.Add)]
        public void OnlyVerifiedSettledCamerasOfTheTrackedTypeAreFound(string type, string verify, string action)
        {
            // Each row breaks exactly one rule: wrong type, not verified, or a pending action.
            var trip = new Trip(Camera(type: type, verify: verify, action: action)).Drive(600, 0, 20);
            Assert.Empty(trip.Events);
        }

        [Theory]
        [InlineData("180", 0.0)]    // camera facing the other way
        [InlineData("90", 0.0)]     // camera facing across the road
        [InlineData("0", 0.0015)]   // camera 150 m to the side of the road
        public void CamerasOutsideTheAngleLimitsAreNotFound(string heading, double lonOffset)
        {
            // 0.0015° of longitude at latitude 24.8 is about 151 m, which puts that camera well
            // off the road.
            var trip = new Trip(Camera(heading: heading, lon: 121.0 + lonOffset)).Drive(600, 0, 20);
            Assert.Empty(trip.Events);
        }

        [Fact]
        public void PassingTheCameraReportsTheGoalThenTheLeaveOnce()
        {
            var trip = new Trip(Camera()).Drive(600, 200, 20);
            Assert.Equal(new[] { "in", "goal", "leave" }, trip.Events);
            Assert.False(trip.Tracker.IsTracking);
        }

        [Fact]
        public void ASkippedCameraIsLetGoAndNotFoundAgainOnTheWayPastIt()
        {
            // The first drive stops 200 m short. After StopCurrentTracking gives the leave,
            // driving on from 190 m south past the camera must not raise a new come-in or a goal.
            var trip = new Trip(Camera()).Drive(600, -200, 20);
            trip.Tracker.StopCurrentTracking();
            trip.Drive(190, 200, 20);
            Assert.Equal(new[] { "in", "leave" }, trip.Events);
        }

        [Fact]
        public void AssigningTheTrackersOwnListBackKeepsItsCameras()
        {
            var trip = new Trip(Camera());
            // Assigning the tracker its own list must not clear the cameras it already holds.
            trip.Tracker.CamRecords = trip.Tracker.CamRecords;
            trip.Drive(600, -50, 20);
            Assert.Equal(new[] { "in" }, trip.Events);
        }

        [Fact]
        public void BelowWalkingPaceTheExtraPositionIsTheLatestFix()
        {
            // At 1 m/s only two positions are sent, at 600 m and 590 m south, and ExtraPosition
            // must equal the second.
            var trip = new Trip(Camera()).Drive(600, -590, 1);
            var extra = trip.Tracker.ExtraPosition;
            Assert.Equal((24.8 - 590 * Metre, 121.0, 1f), (extra.Latitude, extra.Longitude, extra.Speed));
        }

        [Theory]
        [InlineData("南向北", true)]
        [InlineData("北上", true)]
        [InlineData("南北雙向", true)]
        [InlineData("北向南", false)]
        [InlineData("南下", false)]
        [InlineData("西向東", false)]
        [InlineData("往東", false)]
        public void WithoutAHeadingTheDirectionWordsDecide(string direct, bool found)
        {
            // With the heading null, only the northward and two-way direction words let the
            // northbound car find the camera.
            var trip = new Trip(Camera(heading: null, direct: direct)).Drive(600, 0, 20);
            Assert.Equal(found, trip.Events.Contains("in"));
        }
    }
}
