// Stand-in for Mono.Android's Android.Content, Android.Net and Android.Content.PM: contexts and
// intents that hand their work to the stand-in device (StandIn.Device).
using System;
using System.IO;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string SensorService = "sensor";
        public const string WindowService = "window";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => Device.PackageName;
        public Res.Resources Resources { get; } = new Res.Resources();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        public Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(name);
        public PM.Permission CheckSelfPermission(string permission) => Device.CheckPermission(permission);
        public virtual void StartActivity(Intent intent) => Activities.Start(this, intent, -1, null);
        public ComponentName StartService(Intent intent) => Services.Start(intent);
        public ComponentName StartForegroundService(Intent intent) => Services.Start(intent);
        public bool StopService(Intent intent) => Services.Stop(intent.ComponentType);
    }

    public class ContextWrapper : Context { }

    public class ComponentName : Java.Lang.Object { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Type ComponentType { get; }

        public Intent() { }
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public override string ToString() => ComponentType?.Name ?? (Action + (Data == null ? "" : " " + Data));
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>The stand-in device has no framework dimensions: every name is unknown (0).</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
        /// <summary>
        /// Every id gives 0 in this stub, unlike Android, which throws Resources.NotFoundException
        /// for an id it does not know.
        /// </summary>
        public int GetDimensionPixelSize(int id) => 0;
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) =>
            Device.App.GetManifestResourceStream(Device.App.GetName().Name + ".Assets." + fileName)
            ?? throw new Java.IO.FileNotFoundException(fileName);
    }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.IOException { public FileNotFoundException(string m) : base(m) { } }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum ConfigChanges { Locale = 0x4, Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// The parts are joined as given in this stub, unlike Android's Uri.fromParts, which
        /// encodes the scheme-specific part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public override string ToString() => text;
    }
}
