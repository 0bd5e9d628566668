namespace SpeedCam.Utility
{
    /// <summary>
    /// What the speed screens, the overlay and the notification show. The tracker fills it and
    /// the views read it; CamTrackedFix or CamTrackedInt is set while a camera or zone is ahead.
    /// </summary>
    public class SCFloatViewState
    {
        public bool IsFloat = false;
        public bool IsAlarm = false;
        public bool IsAlarmInt = false;
        public CamRecord CamTrackedFix = null;
        public CamRecord CamTrackedInt = null;
        public string CurrentSpeed = "- -";
        public string AlarmDistance = "";
        public string LimitSpeed = "";
        public string AlarmDistanceInt = "";
        public string LimitSpeedInt = "";
        public string AverageSpeed = "";
        public string AlarmTimeInt = "";
    }
}
