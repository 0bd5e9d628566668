// Stand-in for Mono.Android's Android.App: activities, services, dialogs, notifications and
// pending intents. Their lifecycles are driven by the stand-in device (StandIn.Activities,
// StandIn.Services), in the order Android documents.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
        public override Context ApplicationContext => this;
    }

    public class Activity : ContextWrapper
    {
        /// <summary>0 not created or destroyed, 1 created or stopped, 2 started or paused, 3 resumed.</summary>
        internal volatile int Level;
        internal bool Stopped, Finishing, Attached;
        internal readonly List<(int code, Result result, AndroidX.Fragment.App.Fragment fragment)> PendingResults = new();
        internal readonly FrameLayout Decor;

        public Activity() { Decor = new FrameLayout(this) { AttachedToWindow = true }; }

        public Window Window { get; } = new Window();
        public bool IsFinishing => Finishing;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnRestart() { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnAttachedToWindow() { }

        public void SetContentView(int layoutResID)
        {
            Decor.RemoveAllViews();
            Decor.AddView(LayoutInflater.From(this).Inflate(layoutResID, null));
        }

        public View FindViewById(int id) => Decor.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void Finish() => Activities.Finish(this);
        public void FinishAffinity() => Activities.FinishAffinity();
        public bool MoveTaskToBack(bool nonRoot) => Activities.MoveTaskToBack();
        public void RunOnUiThread(Action action) => Device.Ui.RunOrPost(action);
        public void StartActivityForResult(Intent intent, int requestCode) => Activities.Start(this, intent, requestCode, null);
        public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(this, permissions, requestCode);

        internal virtual void DispatchFragments() { }
        /// <summary>
        /// Results arrive here with a null data intent, unlike Android, which passes the intent the
        /// called activity set with its result.
        /// </summary>
        internal virtual void DeliverResult(int code, Result result, AndroidX.Fragment.App.Fragment fragment) => OnActivityResult(code, result, null);
        internal void PerformCreate() { Level = 1; OnCreate(null); }
        internal void PerformRestart() { Stopped = false; OnRestart(); }
        internal void PerformStart() { Level = 2; OnStart(); DispatchFragments(); }
        internal void PerformResume() { Level = 3; OnResume(); DispatchFragments(); if (!Attached) { Attached = true; OnAttachedToWindow(); } }
        internal void PerformPause() { Level = 2; DispatchFragments(); OnPause(); }
        internal void PerformStop() { Level = 1; Stopped = true; DispatchFragments(); OnStop(); }
        internal void PerformDestroy() { Level = 0; DispatchFragments(); OnDestroy(); Decor.AttachedToWindow = false; }
    }

    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);

        /// <summary>
        /// Only posts the notification; Android also marks the service as running in the
        /// foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification) => Device.Notify(id, notification);
        /// <summary>
        /// Passing true clears every notification, not only this service's as in Android, and
        /// passing false does nothing here.
        /// </summary>
        public void StopForeground(bool removeNotification) { if (removeNotification) Device.CancelNotifications(); }
        public void StopSelf() => Services.Stop(GetType());
    }

    [Flags] public enum PendingIntentFlags { Mutable = 0x2000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;
        PendingIntent(Intent intent) { this.intent = intent; }
        /// <summary>
        /// The request code and flags are ignored and each call makes a new object, unlike Android,
        /// where a matching request code and intent return the same PendingIntent and the flags
        /// control updating and mutability.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
        public void Send() => Activities.Start(Application.Context, intent, -1, null);
    }

    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are discarded here; Android registers the channel with them.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text;
        public PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Notification Build() => new Notification { Title = n.Title, Text = n.Text, ContentIntent = n.ContentIntent };
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
        /// <summary>
        /// Any id cancels all notifications here, unlike Android, which removes only the one posted
        /// under that id.
        /// </summary>
        public void Cancel(int id) => Device.CancelNotifications();
    }

    public class Dialog : Java.Lang.Object
    {
        internal string Title, Message;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemClick;
        internal readonly List<(string label, int which, EventHandler<DialogClickEventArgs> handler)> Buttons = new();
        internal View ContentView;
        internal bool Cancelable = true;
        internal readonly Context Owner;

        public Dialog(Context context) { Owner = context; }
        public bool IsShowing => Device.Dialogs.Contains(this);
        public void Show()
        {
            if (ContentView != null) ContentView.AttachedToWindow = true;
            if (!IsShowing) Device.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (ContentView != null) ContentView.AttachedToWindow = false;
            Device.Dialogs.Remove(this);
        }
        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetCancelable(bool flag) => Cancelable = flag;

        internal virtual string Describe() =>
            $"dialog: {Title}{(Message == null ? "" : " | " + Message)}{(Items == null ? "" : " | items: " + string.Join(" / ", Items))}"
            + (Buttons.Count == 0 ? "" : " | buttons: " + string.Join(" ", Buttons.ConvertAll(b => "[" + b.label + "]")));
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons.Add((text, -1, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons.Add((text, -2, handler)); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { d.Items = items; d.ItemClick = handler; return this; }
            public Builder SetView(View view) { d.ContentView = view; return this; }
            public Builder SetCancelable(bool cancelable) { d.Cancelable = cancelable; return this; }
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public int Max { get; set; }
        public int Progress { get; private set; }
        public bool Indeterminate { get; set; }
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons.Add((text, -1, handler));
        public void IncrementProgressBy(int diff) => Progress += diff;
        internal override string Describe() => base.Describe() + $" | progress {Progress}/{Max}";
    }
}
