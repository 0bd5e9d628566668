// Stand-in for Mono.Android's Android.Views and Android.Widget: a plain view tree that keeps its
// state (text, checked, enabled, visibility, background) and raises Click and Touch; layouts are
// inflated from the app's embedded layout XML by StandIn.Res.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        internal bool AttachedToWindow;
        internal string Background;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null ? AttachedToWindow : Parent.IsShown);

        EventHandler click;
        bool peerDisposed;

        /// <summary>
        /// After Dispose, FindViewById gives a new managed peer, whose first handler replaces the
        /// Java view's click listener, so the handlers added before are dropped.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                if (peerDisposed) click = null;
                peerDisposed = false;
                click += value;
            }
            remove { click -= value; }
        }

        protected override void Dispose(bool disposing) => peerDisposed = true;
        public event EventHandler<TouchEventArgs> Touch;

        public bool PerformClick() { click?.Invoke(this, EventArgs.Empty); return click != null; }
        internal void DispatchTouch(MotionEvent e) => Touch?.Invoke(this, new TouchEventArgs(true, e));

        public void SetBackgroundColor(Color color) => Background = color.ToString();
        public void SetBackgroundResource(int resid) => Background = "@drawable/" + Res.Name("Drawable", resid);

        protected virtual void OnAttachedToWindow() { }

        /// <summary>
        /// Ids left unset are 0 here, while Android's are -1 (NO_ID), so FindViewById(0) finds the
        /// first view without an id in this stub, where Android's findViewById would find nothing.
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual string Describe() => "";

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// A child that already has a parent is moved in this stub, unlike Android, which throws
        /// IllegalStateException until the child is removed from its old parent.
        /// </summary>
        public void AddView(View child) { child.Parent?.RemoveView(child); Children.Add(child); child.Parent = this; }
        public void RemoveView(View child) { Children.Remove(child); child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in Children.ToArray()) RemoveView(c); }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children)
            {
                var v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        /// <summary>
        /// The inflated view is returned even when it is attached, unlike Android, which returns
        /// root when root is given and attachToRoot is true. With attachToRoot false, Android also
        /// takes layout parameters from root, which this stub does not.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var v = Res.Inflate(context, resource);
            if (root != null && attachToRoot) root.AddView(v);
            return v;
        }
    }

    [Flags]
    public enum WindowManagerFlags { NotFocusable = 0x8, KeepScreenOn = 0x80, ShowWhenLocked = 0x80000, DismissKeyguard = 0x400000 }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public enum WindowManagerTypes { Phone = 2002, SystemAlert = 2003, ApplicationOverlay = 2038 }

    [Flags]
    public enum GravityFlags { Left = 3, Top = 48 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Format format) : base(w, h)
        {
            Type = type;
            Flags = flags;
        }
        public WindowManagerTypes Type { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public GravityFlags Gravity { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public float HorizontalMargin { get; set; }
        public float VerticalMargin { get; set; }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y, float rawX, float rawY)
        {
            Action = action; this.x = x; this.y = y; RawX = rawX; RawY = rawY;
        }
        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => x;
        public float GetY() => y;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class GridLayout : ViewGroup { public GridLayout(Context context) : base(context) { } }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        string text = "";
        public string Text { get => text; set => text = value ?? ""; }
        public float TextSize { get; private set; } = 14;
        /// <summary>
        /// The unit is ignored and the size is kept as given in this stub, unlike Android, which
        /// converts it to pixels, so a size of 14 with Sp reads back as 14 here.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        internal override string Describe() => " \"" + Text + "\"";
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public Android.Text.InputTypes InputType { get; set; }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public bool Checked { get; set; }
        internal override string Describe() => base.Describe() + (Checked ? " on" : " off");
    }

    public class Switch : CompoundButton { public Switch(Context context) : base(context) { } }

    public interface ISpinnerAdapter { int Count { get; } string GetItemText(int position); }

    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        readonly T[] items;
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) { items = objects; }
        public void SetDropDownViewResource(int resource) { }
        public int Count => items.Length;
        public string GetItemText(int position) => items[position]?.ToString();
    }

    public class Spinner : View
    {
        public Spinner(Context context) : base(context) { }
        public ISpinnerAdapter Adapter { get; set; }
        public int SelectedItemPosition { get; private set; }
        public void SetSelection(int position) => SelectedItemPosition = position;
        internal override string Describe() =>
            Adapter == null || SelectedItemPosition >= Adapter.Count ? "" : $" \"{Adapter.GetItemText(SelectedItemPosition)}\" ({SelectedItemPosition})";
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Print("toast: " + text);
    }
}
