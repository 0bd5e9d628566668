// The stand-in device that hosts the app (Android cannot run here): its settings (location,
// overlay permission, granted permissions, the places its geocoder knows, kept in device.json in
// the data folder), system services, permission prompts, notifications, overlay windows and
// printed output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Newtonsoft.Json;

namespace StandIn
{
    public static class Device
    {
        class State
        {
            public bool Gps = true, Overlay;
            public HashSet<string> Granted = new HashSet<string>();
            public List<Place> Places = new List<Place>();
        }

        /// <summary>A place the geocoder knows: an address line and where it is.</summary>
        public class Place
        {
            public string Address;
            public double Latitude, Longitude;
        }

        static readonly string[] dangerous =
        {
            Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage,
            Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation,
        };
        static readonly string[] normal =
        {
            Android.Manifest.Permission.Internet, Android.Manifest.Permission.AccessNetworkState,
            Android.Manifest.Permission.WakeLock, Android.Manifest.Permission.ForegroundService,
        };

        static State state = new State();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            ["sensor"] = new Android.Hardware.SensorManager(),
            ["window"] = new WindowManager(),
            ["location"] = new Android.Locations.LocationManager(),
            ["power"] = new Android.OS.PowerManager(),
            ["notification"] = new NotificationManager(),
        };

        public static Looper Ui { get; private set; }
        public static string DataDir { get; private set; }
        public static Assembly App { get; private set; }
        public static string PackageName { get; private set; }
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<(View view, WindowManagerLayoutParams lp)> Overlays = new List<(View, WindowManagerLayoutParams)>();
        internal static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
        internal static (Activity activity, string[] permissions, int code)? PendingRequest;

        public static bool GpsOn { get => state.Gps; set { state.Gps = value; Save(); } }
        public static bool OverlayAllowed { get => state.Overlay; set { state.Overlay = value; Save(); } }
        public static volatile bool ScreenOn = true;
        internal static List<Place> Places => state.Places;

        /// <summary>Boots the device with the app installed; settings like "gps=off" apply first.</summary>
        public static void Boot(string dataDir, Assembly app, IEnumerable<string> settings)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            if (Environment.GetEnvironmentVariable("FIREBASE_DATA_DIR") == null)
                Environment.SetEnvironmentVariable("FIREBASE_DATA_DIR", Path.Combine(DataDir, "firebase"));
            App = app;
            var manifest = System.Xml.Linq.XDocument.Load(app.GetManifestResourceStream(app.GetName().Name + ".Properties.AndroidManifest.xml"));
            PackageName = (string)manifest.Root.Attribute("package");
            string file = Path.Combine(DataDir, "device.json");
            if (File.Exists(file)) state = JsonConvert.DeserializeObject<State>(File.ReadAllText(file));
            foreach (var s in settings)
            {
                if (s == "gps=off") GpsOn = false;
                else if (s == "overlay=on") OverlayAllowed = true;
                else throw new ArgumentException("unknown device setting " + s + " (gps=off, overlay=on)");
            }
            Ui = new Looper();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Ui.Invoke(() => Activities.Launch(new Android.Content.Intent(Application.Context, launcher)));
        }

        static void Save()
        {
            if (DataDir != null) File.WriteAllText(Path.Combine(DataDir, "device.json"), JsonConvert.SerializeObject(state));
        }

        public static void Print(string line)
        {
            lock (Console.Out) Console.WriteLine(line);
        }

        /// <summary>An uncaught exception ends the app's process, as on Android.</summary>
        public static void Crash(Exception e)
        {
            Print("crash: " + e);
            Environment.Exit(1);
        }

        public static Java.Lang.Object GetSystemService(string name) => services.TryGetValue(name, out var s) ? s : null;

        /// <summary>
        /// Normal permissions count as granted here whether or not the manifest declares them,
        /// while Android grants them only when they are declared.
        /// </summary>
        public static Permission CheckPermission(string permission) =>
            normal.Contains(permission) || state.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>Runtime permissions not yet granted are asked for; the answer comes from `allow` or `deny`.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int code)
        {
            // Only the four permissions in dangerous bring up a prompt here, so any other
            // permission that is neither normal nor granted is reported denied without a prompt,
            // while Android also prompts for other runtime permissions such as the camera.
            if (permissions.Any(p => dangerous.Contains(p) && !state.Granted.Contains(p)))
                PendingRequest = (activity, permissions, code);
            else
                Ui.Post(() => activity.OnRequestPermissionsResult(code, permissions, permissions.Select(CheckPermission).ToArray()));
        }

        public static void AnswerPermissions(bool allow)
        {
            if (PendingRequest is not var (activity, permissions, code)) { Print("no permission request"); return; }
            PendingRequest = null;
            if (allow) state.Granted.UnionWith(permissions.Where(p => dangerous.Contains(p)));
            Save();
            activity.OnRequestPermissionsResult(code, permissions, permissions.Select(CheckPermission).ToArray());
        }

        internal static void Notify(int id, Notification n) { lock (Notifications) Notifications[id] = n; }
        internal static void CancelNotifications() { lock (Notifications) Notifications.Clear(); }

        class WindowManager : Java.Lang.Object, IWindowManager
        {
            /// <summary>
            /// OverlayAllowed is not checked here, while Android refuses an application-overlay
            /// window from an app that lacks the draw-over-other-apps permission by throwing a
            /// BadTokenException.
            /// </summary>
            public void AddView(View view, ViewGroup.LayoutParams lp)
            {
                if (Overlays.Any(o => o.view == view)) throw new InvalidOperationException("View " + view + " has already been added to the window manager.");
                view.LayoutParameters = lp;
                view.AttachedToWindow = true;
                Overlays.Add((view, (WindowManagerLayoutParams)lp));
            }

            public void RemoveView(View view)
            {
                if (Overlays.RemoveAll(o => o.view == view) == 0) throw new ArgumentException("View not attached to window manager");
                view.AttachedToWindow = false;
            }

            public void UpdateViewLayout(View view, ViewGroup.LayoutParams lp)
            {
                int i = Overlays.FindIndex(o => o.view == view);
                if (i < 0) throw new ArgumentException("View not attached to window manager");
                view.LayoutParameters = lp;
                Overlays[i] = (view, (WindowManagerLayoutParams)lp);
            }
        }
    }
}
