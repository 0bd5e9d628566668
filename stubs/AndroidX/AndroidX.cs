// Stand-in for AndroidX (AppCompat, Fragment, Core): AppCompatActivity, the fragment manager
// (transactions commit posted to the UI thread, or inside FragmentActivity.OnStart if that comes first;
// fragments follow their activity's lifecycle), ActivityCompat and ContextCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal volatile int Level;
        internal FragmentManager Manager;
        internal int ContainerId;

        public FragmentActivity Activity => Manager?.Host;
        public Context Context => Activity;
        public View View { get; private set; }
        public int Id => ContainerId;
        public bool IsAdded => Manager != null;
        public bool IsResumed => Level == 3;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

        public void StartActivity(Intent intent) => Activities.Start(Activity, intent, -1, null);
        public void StartActivityForResult(Intent intent, int requestCode) => Activities.Start(Activity, intent, requestCode, this);

        internal void Create(FragmentManager manager, int id, ViewGroup container)
        {
            Manager = manager;
            ContainerId = id;
            // OnCreate and OnCreateView always get a null Bundle here, while AndroidX passes the
            // saved state when it recreates a fragment.
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(manager.Host), container, null);
            if (View != null) container?.AddView(View);
            Level = 1;
        }

        internal void MoveTo(int level)
        {
            while (Level < level)
            {
                if (++Level == 2) OnStart(); else OnResume();
            }
            while (Level > level && Level > 1)
            {
                if (--Level == 2) OnPause(); else OnStop();
            }
        }

        internal void Destroy()
        {
            MoveTo(1);
            OnDestroyView();
            View?.Parent?.RemoveView(View);
            View = null;
            OnDestroy();
            Level = 0;
            Manager = null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Host;
        internal readonly List<Fragment> Added = new List<Fragment>();
        internal readonly List<Action> Pending = new List<Action>();
        internal FragmentManager(FragmentActivity host) { Host = host; }

        /// <summary>Runs the committed transactions not yet run, in order.</summary>
        internal void ExecutePending()
        {
            var ops = Pending.ToList();
            Pending.Clear();
            ops.ForEach(op => op());
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.ContainerId == id);

        /// <summary>A fragment from a &lt;fragment&gt; tag: created at once, in place.</summary>
        internal void AddFromLayout(Fragment f, int id, ViewGroup parent)
        {
            Added.Add(f);
            f.Create(this, id, parent);
            f.MoveTo(Host.Level);
        }

        internal void Replace(int containerId, Fragment fragment)
        {
            var container = Host.FindViewById(containerId) as ViewGroup
                ?? throw new ArgumentException($"No view found for id 0x{containerId:x} ({Res.Name("Id", containerId)}) for fragment {fragment.GetType().Name}");
            bool present = false;
            foreach (var f in Added.Where(f => f.ContainerId == containerId).ToList())
            {
                if (f == fragment) { present = true; continue; }
                Added.Remove(f);
                f.Destroy();
            }
            if (present) return;
            fragment.Manager?.Added.Remove(fragment);
            if (fragment.Level > 0) fragment.Destroy();
            Added.Add(fragment);
            fragment.Create(this, containerId, container);
            fragment.MoveTo(Host.Level);
        }

        internal void Dispatch()
        {
            foreach (var f in Added.ToList())
            {
                if (Host.Level == 0) { Added.Remove(f); f.Destroy(); }
                else f.MoveTo(Host.Level);
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int id, Fragment f)> ops = new List<(int, Fragment)>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add((containerViewId, fragment)); return this; }

        /// <summary>As on Android, the transaction runs later: posted to the UI thread, or in FragmentActivity.OnStart if that comes first.</summary>
        public int Commit()
        {
            manager.Pending.Add(() => { foreach (var (id, f) in ops) manager.Replace(id, f); });
            Device.Ui.Post(manager.ExecutePending);
            // This stub always returns 0, whereas AndroidX returns the back stack entry's
            // identifier after AddToBackStack and a negative number otherwise.
            return 0;
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
        public FragmentManager SupportFragmentManager { get; }

        internal override void DispatchFragments() => SupportFragmentManager.Dispatch();

        /// <summary>As AndroidX does, the pending fragment transactions run inside OnStart.</summary>
        protected override void OnStart() => SupportFragmentManager.ExecutePending();

        internal override void DeliverResult(int code, Result result, Fragment fragment)
        {
            // The fragment gets a null data Intent here, while on Android it gets the Intent that
            // the finished activity set with SetResult, if any.
            if (fragment != null) fragment.OnActivityResult(code, (int)result, null);
            else base.DeliverResult(code, result, null);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }
        public new class Builder : Android.App.AlertDialog.Builder { public Builder(Context context) : base(context) { } }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context is ignored here, while AndroidX resolves the drawable through that context's
        /// resources and theme.
        /// </summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => Res.Drawable(id);
    }

    /// <summary>
    /// This class is empty here, while the AndroidX FileProvider is a ContentProvider that serves
    /// files through content URIs such as those from GetUriForFile.
    /// </summary>
    public class FileProvider : Java.Lang.Object { }
}
