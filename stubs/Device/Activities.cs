// The stand-in device's activity and service manager: one task of activities, pages of other apps
// (settings, store, share) over it, and the lifecycle order Android documents: the old top pauses,
// the new one starts and resumes, then the old one stops; on return OnRestart, OnStart, then
// OnActivityResult, then OnResume.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;

namespace StandIn
{
    public static class Activities
    {
        internal static readonly List<Activity> Task = new List<Activity>();
        internal static readonly List<(string name, Activity caller, int code, Fragment fragment)> Pages = new();
        internal static bool InFront = true;
        static bool closed;

        internal static Activity Top => Task.LastOrDefault(a => !a.Finishing);

        public static void Start(Context from, Intent intent, int code, Fragment fragment)
        {
            if (intent.ComponentType != null) Device.Ui.Post(() => Launch(intent));
            else OpenPage(intent.ToString(), from as Activity, code, fragment);
        }

        /// <summary>Another app's page comes over the task until `return`.</summary>
        public static void OpenPage(string name, Activity caller, int code, Fragment fragment)
        {
            Pages.Add((name, caller, code, fragment));
            Device.Print("page: " + name + (code >= 0 ? $" (request {code})" : ""));
            Device.Ui.Post(Settle);
        }

        internal static void Launch(Intent intent)
        {
            var top = Top;
            if (top != null && top.GetType() == intent.ComponentType && intent.Flags.HasFlag(ActivityFlags.SingleTop))
            {
                // A SingleTop launch onto an activity of the same type reuses it here without
                // calling OnNewIntent, which Android calls on the existing instance with the new
                // intent.
                Task.Remove(top);
                Task.Add(top);
            }
            else
            {
                var a = (Activity)Activator.CreateInstance(intent.ComponentType);
                Task.Add(a);
                closed = false;
                a.PerformCreate();
            }
            InFront = true;
            Pages.Clear();
            Settle();
        }

        internal static void Finish(Activity a)
        {
            a.Finishing = true;
            Device.Ui.Post(Settle);
        }

        internal static void FinishAffinity()
        {
            Task.ForEach(a => a.Finishing = true);
            Device.Ui.Post(Settle);
        }

        internal static bool MoveTaskToBack()
        {
            InFront = false;
            Device.Ui.Post(Settle);
            return true;
        }

        public static void Return(bool ok)
        {
            if (Pages.Count == 0) { Device.Print("no page to return from"); return; }
            var page = Pages[^1];
            Pages.RemoveAt(Pages.Count - 1);
            if (page.caller != null && page.code >= 0 && Task.Contains(page.caller))
                page.caller.PendingResults.Add((page.code, ok ? Result.Ok : Result.Canceled, page.fragment));
            Settle();
        }

        /// <summary>Brings every activity to the state the task calls for, in Android's order.</summary>
        internal static void Settle()
        {
            var want = InFront && Pages.Count == 0 ? Top : null;
            foreach (var a in Task.ToList()) if (a != want && a.Level == 3) a.PerformPause();
            if (want != null)
            {
                if (want.Level == 1 && want.Stopped) want.PerformRestart();
                if (want.Level == 1) want.PerformStart();
                foreach (var r in want.PendingResults.ToList())
                {
                    want.PendingResults.Remove(r);
                    want.DeliverResult(r.code, r.result, r.fragment);
                }
                if (want.Level == 2 && want == Top && InFront && Pages.Count == 0) want.PerformResume();
            }
            foreach (var a in Task.ToList()) if (a != want && a.Level == 2) a.PerformStop();
            foreach (var a in Task.Where(a => a.Finishing).ToList())
            {
                a.PerformDestroy();
                Task.Remove(a);
                Device.Dialogs.RemoveAll(d => d.Owner == a);
            }
            if (Task.Count == 0 && !closed)
            {
                closed = true;
                Device.Print("app: closed");
            }
        }
    }

    public static class Services
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int startId;

        public static ComponentName Start(Intent intent)
        {
            Device.Ui.Post(() =>
            {
                if (!running.TryGetValue(intent.ComponentType, out var s))
                {
                    running[intent.ComponentType] = s = (Service)Activator.CreateInstance(intent.ComponentType);
                    s.OnCreate();
                }
                s.OnStartCommand(intent, 0, ++startId);
            });
            // This stub always returns an empty ComponentName, whereas Android returns the name of
            // the service it started, or null if no service matches.
            return new ComponentName();
        }

        public static bool Stop(Type type)
        {
            Device.Ui.Post(() => { if (running.Remove(type, out var s)) s.OnDestroy(); });
            // This stub always returns true and stops the service later, whereas Android returns
            // true only if a matching service was running and false otherwise.
            return true;
        }

        internal static IEnumerable<Type> Running => running.Keys;
    }
}
