// Stand-in for the rest of Mono.Android that the app calls: Android.OS (Build, Bundle, power
// manager), Android.Hardware (light sensor), Android.Locations (GPS fixes from the device's `fix`
// command; a geocoder that knows only the device's listed places), Android.Graphics (no
// renderer), Android.Provider, Android.Text, Android.Util and Android.Manifest.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
            public const string BindScreeningService = "android.permission.BIND_SCREENING_SERVICE";
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
    public interface IBinder : Android.Runtime.IJavaObject { }

    public enum BuildVersionCodes { M = 23, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        /// <summary>
        /// Always Tiramisu (33) in this stub, unlike Android, where this is the running device's
        /// API level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 0x1, ScreenBright = 0xa, AcquireCausesWakeup = 0x10000000 }

    public class PowerManager : Java.Lang.Object
    {
        public bool IsInteractive => Device.ScreenOn;
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags);

        public class WakeLock : Java.Lang.Object
        {
            readonly WakeLockFlags flags;
            internal WakeLock(WakeLockFlags flags) { this.flags = flags; }
            public bool IsHeld { get; private set; }
            /// <summary>
            /// The timeout is ignored in this stub, unlike Android, which releases the lock by
            /// itself when the timeout ends.
            /// </summary>
            public void Acquire(long timeout) => Acquire();
            public void Acquire()
            {
                IsHeld = true;
                if (flags.HasFlag(WakeLockFlags.AcquireCausesWakeup)) Device.ScreenOn = true;
            }
            /// <summary>
            /// One Release clears the lock in this stub, unlike Android's wake locks, which are
            /// reference-counted by default and need one Release for each Acquire.
            /// </summary>
            public void Release() => IsHeld = false;
        }
    }
}

namespace Android.Hardware
{
    public enum SensorType { Light = 5 }
    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }
    public enum SensorStatus { Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }

    public class Sensor : Java.Lang.Object
    {
        public Sensor(SensorType type) { Type = type; }
        public SensorType Type { get; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        public SensorEvent(Sensor sensor, float[] values) { Sensor = sensor; Values = values; }
        public Sensor Sensor { get; }
        public IList<float> Values { get; }
    }

    public interface ISensorEventListener : Android.Runtime.IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        internal static readonly Sensor Light = new Sensor(SensorType.Light);
        internal static readonly List<ISensorEventListener> Listeners = new List<ISensorEventListener>();
        public Sensor GetDefaultSensor(SensorType type) => type == SensorType.Light ? Light : null;
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            if (sensor == null) return false;
            Listeners.Add(listener);
            return true;
        }
        public void UnregisterListener(ISensorEventListener listener) => Listeners.Remove(listener);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public Location(Location l)
        {
            Provider = l.Provider; Latitude = l.Latitude; Longitude = l.Longitude; Altitude = l.Altitude;
            Speed = l.Speed; Bearing = l.Bearing; Accuracy = l.Accuracy; Time = l.Time;
        }
        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Speed { get; set; }
        public float Bearing { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }

        /// <summary>Great-circle distance in metres on the mean earth radius.</summary>
        public float DistanceTo(Location dest)
        {
            // This is a sphere, unlike Android's Location.distanceTo, which works on the WGS84
            // ellipsoid, so results differ slightly from Android's.
            const double R = 6371008.8, D = Math.PI / 180;
            double dLat = (dest.Latitude - Latitude) * D, dLon = (dest.Longitude - Longitude) * D;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Latitude * D) * Math.Cos(dest.Latitude * D) * Math.Pow(Math.Sin(dLon / 2), 2);
            return (float)(2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a))));
        }
    }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        internal static readonly List<ILocationListener> Listeners = new List<ILocationListener>();
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Device.GpsOn;
        /// <summary>
        /// The provider, minimum time and minimum distance are ignored in this stub, unlike
        /// Android, which uses them to choose and throttle updates.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            lock (Listeners) Listeners.Add(listener);
        }
        public void RemoveUpdates(ILocationListener listener) { lock (Listeners) Listeners.Remove(listener); }
    }

    public class Address : Java.Lang.Object
    {
        internal string Line;
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string GetAddressLine(int index) => index == 0 ? Line : null;
    }

    /// <summary>
    /// There is no geocoding service on the stand-in device: the geocoder knows only the places
    /// listed in the device's data folder (Places in device.json), and with none it finds nothing.
    /// </summary>
    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context) { }

        static Address Of(Device.Place p) => new Address { Line = p.Address, Latitude = p.Latitude, Longitude = p.Longitude };

        /// <summary>The places whose address holds the text.</summary>
        public IList<Address> GetFromLocationName(string locationName, int maxResults) =>
            Device.Places.Where(p => p.Address.Contains(locationName)).Take(maxResults).Select(Of).ToList();

        /// <summary>The places nearest the point first.</summary>
        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            var here = new Location("") { Latitude = latitude, Longitude = longitude };
            return Device.Places.OrderBy(p => here.DistanceTo(new Location("") { Latitude = p.Latitude, Longitude = p.Longitude }))
                .Take(maxResults).Select(Of).ToList();
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int r, g, b;
        public Color(int r, int g, int b) { this.r = r; this.g = g; this.b = b; }
        public override string ToString() => $"#{r:X2}{g:X2}{b:X2}";
    }

    public enum Format { Translucent = -3 }

    public class Paint : Java.Lang.Object { }

    /// <summary>No renderer: bitmaps keep their size only.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public int Width, Height;
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };
        public class Config : Java.Lang.Object { public static readonly Config Argb8888 = new Config(); }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { }
        public void Scale(float sx, float sy) { }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int IntrinsicWidth { get; internal set; } = -1;
        public int IntrinsicHeight { get; internal set; } = -1;
        public void SetBounds(int left, int top, int right, int bottom) { }
        public void Draw(Canvas canvas) { }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public static bool CanDrawOverlays(Context context) => Device.OverlayAllowed;
    }

    public static class Telephony { }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 0x1, ClassNumber = 0x2, TextFlagNoSuggestions = 0x80000 }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}
