/*
 * Drives the speed-camera alerts: positions assigned to CarPosition are passed to two CamTracker
 * instances, one for fixed cameras and one for interval zones, whose come-in and leave callbacks
 * fill AppData.FloatViewState, play sounds and speak notices. Init wires all of this and must run
 * before positions arrive; it starts a housekeeping timer for idle auto-close and for pushing the
 * state to the speed fragment, float view and notification. A come-in starts a 100 ms timer for
 * that camera type, which updates distance, time and speed until the car is 20 m past the target.
 * Once IsAppClosed is set, a running timer stops itself on its next tick.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.Locations;
using SpeedCam;
using SpeedCam.Utility;
using Plugin.SimpleAudioPlayer;
using System.Reflection;
using System.IO;
using SpeedCam.Fragments;

namespace SpeedCam.Utility
{
    public class AppCamTracker
    {
        /// <summary>
        /// Checked by the timer handlers; once true, a running timer stops and closes itself on its
        /// next tick.
        /// </summary>
        bool IsAppClosed = false;
        CamTracker _CamTracker;
        CamTracker _FixTracker;
        CamTracker _IntTracker;
        Location _CarPosition;
        /// <summary>
        /// Last moment the car was faster than 10 km/h; the auto-close check measures idle time
        /// from here.
        /// </summary>
        DateTime IdleTime = DateTime.Now;
        /// <summary>
        /// Housekeeping timer, 1 s normally and switched to tInterval (100 ms) while either alarm
        /// is active, so the display refreshes every 100 ms during an alert.
        /// </summary>
        Timer tmrAutoClose = new Timer(1000);
        /// <summary>
        /// Runs only from a fixed camera's come-in until the car is more than 20 m past that
        /// camera.
        /// </summary>
        Timer tmrFixTracker = new Timer(100);
        /// <summary>
        /// Runs only from an interval zone's come-in until the car is more than 20 m past the zone
        /// length, or the time budget is negative.
        /// </summary>
        Timer tmrIntTracker = new Timer(100);
        const int tInterval = 100;
        /// <summary>
        /// Invoked with true on each alert when EnableScreenOnAuto is set; AppData.Init assigns it.
        /// </summary>
        public Action<bool> CommandTurnScreenOnOff;

        public Location CarPosition
        {
            get
            {
                return _CarPosition;
            }
            // Forwards the fix to every existing tracker, then converts speed from m/s to km/h: 3
            // m/s becomes 10.8 km/h, above 10, so the idle clock resets. The value must not be
            // null, since Speed is read unconditionally.
            set
            {
                _CarPosition = value;
                if(_CamTracker != null)
                {
                    _CamTracker.CarPosition = value;
                }
                if(_FixTracker != null)
                {
                    _FixTracker.CarPosition = value;
                }
                if(_IntTracker != null)
                {
                    _IntTracker.CarPosition = value;
                }
                double cSpeed = value.Speed * 3.6;
                if (cSpeed > 10)
                {
                    IdleTime = DateTime.Now;
                }
            }
        }

        public List<CamRecord> CamRecords
        {
            private get { return null; }
            set
            {
                // The trackers only exist after Init, which gives them AppData.CamRecords; before
                // that, assigning here has no effect.
                if(_FixTracker != null)
                {
                    _FixTracker.CamRecords = value;
                }
                if (_IntTracker != null)
                {
                    _IntTracker.CamRecords = value;
                }
            }
        }

        public AppCamTracker()
        {
            _CamTracker = null;
        }

        /// <summary>
        /// Finalizer marks the tracker closed and releases the three timers.
        /// </summary>
        ~AppCamTracker()
        {
            IsAppClosed = true;
            tmrAutoClose.Close();
            tmrFixTracker.Close();
            tmrIntTracker.Close();
        }

        public void Init()
        {
            // One player per alert sound: the urgency beep near the target, the come-in sound and
            // the leave sound, each loaded from an embedded mp3.
            ISimpleAudioPlayer playCamUrgency = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            ISimpleAudioPlayer playCamComeIn = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            ISimpleAudioPlayer playCamLeave = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            var assembly = typeof(AppCamTracker).GetTypeInfo().Assembly;

            playCamUrgency.Load(assembly.GetManifestResourceStream("SpeedCam.Resources.Raw.CamUrgency.mp3"));
            playCamComeIn.Load(assembly.GetManifestResourceStream("SpeedCam.Resources.Raw.CamComeIn.mp3"));
            playCamLeave.Load(assembly.GetManifestResourceStream("SpeedCam.Resources.Raw.CamLeave.mp3"));

            playCamUrgency.Volume = 1.0;
            playCamComeIn.Volume = 1.0;
            playCamLeave.Volume = 1.0;

            // Auto-close check: with the default AutoCloseAppTime of 10, the app closes after 600
            // idle seconds, that is ten minutes without exceeding 10 km/h. CloseApp runs on the
            // timer's thread.
            tmrAutoClose.Elapsed += (s, e) =>
            {
                TimeSpan tsAutoClose = DateTime.Now - IdleTime;
                if (AppData.Settings.EnableAutoCloseApp && tsAutoClose.TotalSeconds > AppData.Settings.AutoCloseAppTime * 60)
                {
                    IsAppClosed = true;
                    tmrAutoClose.Stop();
                    tmrAutoClose.Close();

                    AppData.CloseApp?.Invoke();
                }
                if(IsAppClosed)
                {
                    tmrAutoClose.Stop();
                    tmrAutoClose.Close();
                }
                // The new interval applies from the next tick.
                tmrAutoClose.Interval = (AppData.FloatViewState.IsAlarm || AppData.FloatViewState.IsAlarmInt) ? tInterval : 1000;
                // Without a position yet, this tick skips the speed display and the UI updates.
                if (_CarPosition == null)
                {
                    return;
                }
                AppData.FloatViewState.CurrentSpeed = ((int)(_CarPosition.Speed * 3.6)).ToString();

                FragmentSpeed.Instance.UpdateState(AppData.FloatViewState);
                AppData.FloatView.UpdateState(AppData.FloatViewState);
                AppData.GeoService?.UpdateNotification(AppData.FloatViewState);
            };
            tmrAutoClose.Start();

            // Every 100 ms after a fixed camera comes in: reads the tracker's extrapolated
            // position and its projected distance in metres to the tracked camera, and estimates
            // the seconds to arrival as distance over speed in m/s.
            tmrFixTracker.Elapsed += (s, e) =>
            {
                if (IsAppClosed)
                {
                    tmrFixTracker.Stop();
                    tmrFixTracker.Close();
                    return;
                }
                if(AppData.Settings.EnableScreenOnAuto)
                {
                    CommandTurnScreenOnOff?.Invoke(true);
                }
                Location posExtraFix = _FixTracker.ExtraPosition;
                double dtDistFix = _FixTracker.GetProjectDistance(AppData.FloatViewState.CamTrackedFix, posExtraFix);
                double cSpeed = posExtraFix.Speed * 3.6;
                // At 20 m/s (72 km/h) and 100 m this gives 5 s, under the 6 s threshold, so the
                // urgency sound plays unless it is already playing. At zero speed the double
                // division yields infinity or NaN, which fails cTime < 6, and cSpeed > 5 fails
                // too.
                double cTime = dtDistFix / posExtraFix.Speed;
                if (AppData.Settings.EnableAlarmSound && !playCamUrgency.IsPlaying && (cSpeed > 5) && (cTime < 6) && (dtDistFix > 0))
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        playCamUrgency.Play();
                    });
                }


                // A negative distance means the camera is behind; the display clamps it to 0 M.
                AppData.FloatViewState.AlarmDistance = string.Format("{0:0} M", ((dtDistFix > 0) ? dtDistFix : 0));
                AppData.FloatViewState.CurrentSpeed = ((int)cSpeed).ToString();
                // Tracking ends once the camera is more than 20 m behind; the next come-in starts
                // the timer again.
                if (dtDistFix < -20)
                {
                    tmrFixTracker?.Stop();
                    AppData.FloatViewState.IsAlarm = false;
                    AppData.FloatViewState.CamTrackedFix = null;
                }
            };
            // The tracker is created after its timer handler is attached; the handler reads
            // _FixTracker only once the come-in callback starts the timer, so the field is set
            // before the first tick.
            _FixTracker = new CamTracker();
            _FixTracker.CamRecords = AppData.CamRecords;
            _FixTracker.TrackCamType = CamType.Fixed;
            _FixTracker.OnCamComeIn = (rec, pos) =>
            {
                AppData.FloatViewState.CamTrackedFix = rec;
                AppData.FloatViewState.LimitSpeed = rec.limit;
                AppData.FloatViewState.IsAlarm = true;
                tmrFixTracker?.Start();

                if (AppData.Settings.EnableScreenOnAuto)
                {
                    CommandTurnScreenOnOff?.Invoke(true);
                }
                if (AppData.Settings.EnableAlarmSound)
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        playCamComeIn.Play();
                    });
                }
                if (AppData.Settings.EnableAlarmCam)
                {
                    MainActivity.Current.RunOnUiThread(async () =>
                    {
                        await Xamarin.Essentials.TextToSpeech.SpeakAsync($"前方有測速照相，限速{rec.limit}公里");
                    });
                }
                if ((pos.Speed * 3.6 > Convert.ToDouble(rec.limit)) && AppData.Settings.EnableAlarmSpeed)
                {
                    MainActivity.Current.RunOnUiThread(async () =>
                    {
                        await Xamarin.Essentials.TextToSpeech.SpeakAsync("已超速");
                    });
                }
            };
            // Plays the leave sound and speaks a passed notice; it does not stop the timer, which
            // stops itself 20 m past the camera.
            _FixTracker.OnCamLeave = (rec, pos) =>
            {
                if (AppData.Settings.EnableScreenOnAuto)
                {
                    CommandTurnScreenOnOff?.Invoke(true);
                }
                if (AppData.Settings.EnableAlarmSound)
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        playCamLeave.Play();
                    });
                }
                if (AppData.Settings.EnableAlarmCam)
                {
                    MainActivity.Current.RunOnUiThread(async () =>
                    {
                        await Xamarin.Essentials.TextToSpeech.SpeakAsync("通過");
                    });
                }
            };
            _FixTracker.OnCamGoal = async (rec, pos) =>
            {
            };
            // Interval-zone state kept in locals that both the interval timer handler and the
            // interval come-in callback capture, so the two share it. alarmDist is the zone length
            // in metres and alarmTime the seconds needed to drive it at the limit; accDist is the
            // metres driven between real fixes, and dtTracking and dmTracking are the seconds and
            // metres since the zone started.
            bool bIntTracking = false;
            double alarmDist = 0;
            double alarmTime = 0;
            double accDist = 0;
            double dtTracking = 0;
            double dmTracking = 0;
            Location posLastInt = new Location("IntTracker");
            DateTime dtIntTracking = DateTime.Now;
            // Each tick starts timing the first time the projected distance to the tracked camera
            // reaches zero or below, then accumulates distance and elapsed time and updates the
            // remaining time, remaining distance, average speed and current speed.
            tmrIntTracker.Elapsed += (s, e) =>
            {
                if (IsAppClosed)
                {
                    bIntTracking = false;
                    tmrIntTracker.Stop();
                    tmrIntTracker.Close();
                    return;
                }
                if (AppData.Settings.EnableScreenOnAuto)
                {
                    CommandTurnScreenOnOff?.Invoke(true);
                }

                // Entering the zone resets the counters and anchors the start position and time;
                // later ticks skip this because bIntTracking stays true.
                if (!bIntTracking && _IntTracker.GetProjectDistance(AppData.FloatViewState.CamTrackedInt, _IntTracker.ExtraPosition) <= 0)
                {
                    bIntTracking = true;
                    AppData.FloatViewState.IsAlarmInt = true;
                    posLastInt = _IntTracker.CarPosition;
                    dtIntTracking = DateTime.Now;
                    accDist = 0;
                    dtTracking = 0;
                    dmTracking = 0;
                }

                // A negative time budget ends tracking at once and clears the interval alarm.
                if (alarmTime < 0)
                {
                    bIntTracking = false;
                    tmrIntTracker.Stop();

                    AppData.FloatViewState.IsAlarmInt = false;
                    AppData.FloatViewState.CamTrackedInt = null;
                    return;
                }
                if (bIntTracking)
                {
                    // Distance is added only when the raw fix has moved, so ticks that repeat the
                    // same fix are not counted twice; dmTracking adds the gap from the last fix to
                    // the extrapolated position, which is recomputed on each tick, not
                    // accumulated.
                    if ((_IntTracker.CarPosition.Latitude - posLastInt.Latitude != 0) || (_IntTracker.CarPosition.Longitude - posLastInt.Longitude != 0))
                    {
                        accDist = accDist + posLastInt.DistanceTo(_IntTracker.CarPosition);
                        posLastInt = _IntTracker.CarPosition;
                    }
                    TimeSpan dtSpan = DateTime.Now - dtIntTracking;
                    dtTracking = dtSpan.TotalSeconds;
                    dmTracking = accDist + _IntTracker.ExtraPosition.DistanceTo(_IntTracker.CarPosition);
                }
                // Before entry dtTracking and dmTracking are 0, so the full budget shows: a 1600 m
                // zone at 70 km/h gives 82 s, displayed as 1:22.
                int iRemainTime = (int)(alarmTime - dtTracking);
                int iRemainDist = (int)(alarmDist - dmTracking);
                AppData.FloatViewState.AlarmTimeInt = (iRemainTime > 0) ? $"{iRemainTime / 60}:{iRemainTime % 60:00}" : "0:00";
                AppData.FloatViewState.AlarmDistanceInt = ((iRemainDist > 0) ? iRemainDist : 0) + " M";
                // Before the zone is entered dtTracking is 0, and the average shows 0.
                AppData.FloatViewState.AverageSpeed = (dtTracking > 0 ? (int)(dmTracking / dtTracking * 3.6) : 0).ToString();
                AppData.FloatViewState.CurrentSpeed = ((int)(_IntTracker.CarPosition.Speed * 3.6)).ToString();

                // The urgency sound plays within the last 150 m before the zone length is reached.
                if (iRemainDist < 150 && iRemainDist >= 0 && AppData.Settings.EnableAlarmSound && !playCamUrgency.IsPlaying)
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        playCamUrgency.Play();
                    });
                }

                // More than 20 m beyond the zone length ends tracking, resets the counters and
                // plays the leave sound.
                if (iRemainDist < -20)
                {
                    bIntTracking = false;
                    tmrIntTracker.Stop();

                    AppData.FloatViewState.IsAlarmInt = false;
                    AppData.FloatViewState.CamTrackedInt = null;
                    accDist = 0;
                    dtTracking = 0;
                    dmTracking = 0;
                    if (AppData.Settings.EnableAlarmSound)
                    {
                        MainActivity.Current.RunOnUiThread(() =>
                        {
                            playCamLeave.Play();
                        });
                    }
                }
            };
            _IntTracker = new CamTracker();
            _IntTracker.CamRecords = AppData.CamRecords;
            _IntTracker.TrackCamType = CamType.Interval;
            _IntTracker.AlarmTime = 10; // 10秒鐘進入警戒半徑
            _IntTracker.AlarmAngleCarTarget = 35; // 預計到達角度與區間測速終點間差小於35度則警告
            _IntTracker.AlarmAngleCarCam = 35; // 區間測速終點與目前位置角度差，小於正負35度則為同方向
            // Sets alarmTime = alarmDist / limit × 3.6: a 1600 m zone at 70 km/h gives 1600 / 70 ×
            // 3.6 ≈ 82.3 s. bIntTracking is cleared so timing restarts only when the zone start is
            // reached. Both values must be numeric text.
            _IntTracker.OnCamComeIn = (rec, pos) =>
            {
                AppData.FloatViewState.CamTrackedInt = rec;
                AppData.FloatViewState.LimitSpeedInt = rec.limit;
                AppData.FloatViewState.IsAlarmInt = true;

                bIntTracking = false;
                alarmDist = Convert.ToDouble(_IntTracker.CamTracked.CamAlarmInterval);
                alarmTime = alarmDist / Convert.ToDouble(_IntTracker.CamTracked.limit) * 3.6;
                accDist = 0;
                tmrIntTracker?.Start();
                
                if (AppData.Settings.EnableScreenOnAuto)
                {
                    CommandTurnScreenOnOff?.Invoke(true);
                }
                if (AppData.Settings.EnableAlarmSound)
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        playCamComeIn.Play();
                    });
                }
                if (AppData.Settings.EnableAlarmCam)
                {
                    MainActivity.Current.RunOnUiThread(async () =>
                    {
                        await Xamarin.Essentials.TextToSpeech.SpeakAsync($"前方有區間測速，限速{rec.limit}公里");
                    });
                }
            };
            // Plays only the leave sound; the end of the zone is handled by the timer.
            _IntTracker.OnCamLeave = (rec, pos) =>
            {
                if (AppData.Settings.EnableScreenOnAuto)
                {
                    CommandTurnScreenOnOff?.Invoke(true);
                }
                if (AppData.Settings.EnableAlarmSound)
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        playCamLeave.Play();
                    });
                }
            };
            _IntTracker.OnCamGoal = async (rec, pos) =>
            {
            };
            // Turns the screen on once at startup when auto screen-on is enabled.
            if (AppData.Settings.EnableScreenOnAuto)
            {
                CommandTurnScreenOnOff?.Invoke(true);
            }
        }

        /// <summary>
        /// Closes all timers, drops the trackers and marks the tracker closed; later CarPosition
        /// and CamRecords assignments skip the null trackers.
        /// </summary>
        public void Terminate()
        {
            tmrAutoClose.Close();
            tmrFixTracker.Close();
            tmrIntTracker.Close();
            _CamTracker = null;
            _FixTracker = null;
            _IntTracker = null;
            IsAppClosed = true;
        }

        /// <summary>
        /// Prefixes the raw-resources namespace, so CamLeave.mp3 becomes
        /// SpeedCam.Resources.Raw.CamLeave.mp3; GetManifestResourceStream returns null when no such
        /// resource exists.
        /// </summary>
        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(MainActivity).Assembly;

            return assembly.GetManifestResourceStream("SpeedCam.Resources.Raw." + filename);
        }

        /// <summary>
        /// Builds a fixed list of verified interval-type records, with coordinates, limit in km/h,
        /// heading and zone length in metres all held as strings, the shape the trackers read.
        /// </summary>
        private List<CamRecord> GetTestCams()
        {
            List<CamRecord> camRecords = new List<CamRecord>();
            camRecords.Add(new CamRecord
            {
                Latitude = "24.9906",
                Longitude = "121.5228",
                limit = "70",
                CamHeading = "280",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "1600",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.9941",
                Longitude = "121.49",
                limit = "70",
                CamHeading = "95",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "3000",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.792490236445804",
                Longitude = "121.00253667968813",
                limit = "60",
                CamHeading = "300",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "1000",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.798804809151317",
                Longitude = "120.99371357202465",
                limit = "60",
                CamHeading = "300",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "1000",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.796618837459913",
                Longitude = "121.00197625644881",
                limit = "55",
                CamHeading = "300",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "375",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.794470771905964",
                Longitude = "121.0031381860147",
                limit = "50",
                CamHeading = "325",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "200",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.793598238024124",
                Longitude = "120.9974089284949",
                limit = "30",
                CamHeading = "325",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "250",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.791204921790943",
                Longitude = "121.00908812400671",
                limit = "30",
                CamHeading = "135",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "275",
            });
            camRecords.Add(new CamRecord
            {
                Latitude = "24.791933863353396",
                Longitude = "121.00952827876375",
                limit = "30",
                CamHeading = "315",
                CamType = CamType.Interval,
                CamVerify = CamVerify.Verified,
                CamAlarmInterval = "135",
            });

            return camRecords;
        }
    }
}
