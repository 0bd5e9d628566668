namespace SpeedCam.Utility
{
    /// <summary>
    /// Camera kinds, stored as text in CamRecord.CamType.
    /// </summary>
    public static class CamType
    {
        public const string Unknow = "Unknow";
        public const string Fixed = "Fixed";
        public const string Movable = "Movable";
        public const string Video = "Video";
        public const string RedLight = "RedLight";
        public const string Interval = "Interval";
        public const string TechLawEnforce = "TechLawEnforce";
    }

    /// <summary>
    /// What a change record does to the camera with its CamKey.
    /// </summary>
    public static class CamAction
    {
        public const string None = "None";
        public const string Empty = "Empty";
        public const string Add = "Add";
        public const string Update = "Update";
        public const string Delete = "Delete";
    }

    /// <summary>
    /// Review state of a camera; only Verified cameras raise alarms.
    /// </summary>
    public static class CamVerify
    {
        public const string Empty = "Empty";
        public const string Unverified = "Unverified";
        public const string Verified = "Verified";
        public const string Reviewed = "Reviewed";
        public const string Feedback = "Feedback";
    }
}
