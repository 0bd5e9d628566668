// What a person does with the stand-in device, for the example's typed commands: look at the
// screen, tap, type, answer dialogs and permission prompts, drive (GPS fixes), and so on. Every
// call runs on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Host
    {
        static T Ui<T>(Func<T> f) { T r = default; Device.Ui.Invoke(() => r = f()); return r; }
        static void Ui(Action a) => Device.Ui.Invoke(a);

        /// <summary>Waits (two seconds at most) until the UI thread and the network have had nothing to do for a moment.</summary>
        public static void Settle()
        {
            for (int quiet = 0, n = 0; quiet < 3 && n < 80; n++)
            {
                Thread.Sleep(25);
                quiet = Device.Ui.Idle && Firebase.LocalFirebase.InFlight == 0 ? quiet + 1 : 0;
            }
        }

        public static List<string> Screen() => Ui(() =>
        {
            var lines = new List<string>();
            var top = Activities.Top;
            if (top == null) lines.Add("activity: none");
            else if (!Activities.InFront) lines.Add($"activity: {top.GetType().Name} (in background)");
            else
            {
                lines.Add($"activity: {top.GetType().Name}" + (Activities.Pages.Count > 0 ? " (covered)" : ""));
                Views(top.Decor, lines);
                foreach (var f in (top as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.Added ?? new())
                {
                    if (f is SupportMapFragment m && m.View?.IsShown == true)
                    {
                        lines.Add($"  map @{m.Map.CameraPosition.Target} zoom {m.Map.CameraPosition.Zoom}");
                        lines.AddRange(m.Map.Markers.Where(k => k.Visible).Select(k => "  " + k.Describe()));
                    }
                    if (f is SupportStreetViewPanoramaFragment p && p.Panorama.Position != null)
                        lines.Add($"  street view @{p.Panorama.Position} bearing {p.Panorama.PanoramaCamera.Bearing}");
                }
            }
            foreach (var d in Device.Dialogs)
            {
                lines.Add(d.Describe());
                if (d.ContentView is TextView box) lines.Add($"  input \"{box.Text}\"");
            }
            if (Device.PendingRequest is var (_, perms, code))
                lines.Add($"permission request {code}: " + string.Join(", ", perms.Select(p => p.Replace("android.permission.", ""))));
            foreach (var p in Activities.Pages) lines.Add("page: " + p.name + (p.code >= 0 ? $" (request {p.code})" : ""));
            foreach (var (view, lp) in Device.Overlays)
            {
                lines.Add($"overlay at {lp.X},{lp.Y}");
                Views(view, lines);
            }
            lock (Device.Notifications)
                foreach (var n in Device.Notifications.Values) lines.Add($"notification: {n.Title} | {n.Text}");
            lines.Add($"screen {(Device.ScreenOn ? "on" : "off")}" + (top != null && top.Window.Flags.HasFlag(WindowManagerFlags.KeepScreenOn) ? ", kept on" : ""));
            return lines;
        });

        static void Views(View v, List<string> lines)
        {
            if (v.Visibility != ViewStates.Visible) return;
            string name = v.Id == 0 ? null : Res.Name("Id", v.Id);
            if (name != null)
                lines.Add($"  {name}{v.Describe()}{(v.Background == null ? "" : " background " + v.Background)}{(v.Enabled ? "" : " disabled")}");
            if (v is ViewGroup g) foreach (var c in g.Children.ToList()) Views(c, lines);
        }

        static View Find(string id)
        {
            int value = Res.Value("Id", id);
            var dialogView = Device.Dialogs.LastOrDefault()?.ContentView;
            var v = dialogView != null && (id == "dialog" || dialogView.Id == value) ? dialogView
                : Activities.InFront && Activities.Pages.Count == 0 ? Activities.Top?.Decor.FindViewById(value) : null;
            if (v == null || !v.IsShown) Device.Print("no view " + id + " on the screen");
            return v == null || !v.IsShown ? null : v;
        }

        /// <summary>
        /// The pending permission request, and under it an open dialog, takes every touch until it is
        /// answered: a touch on anything else is refused with a line `blocked: …`.
        /// </summary>
        static bool Blocked(View target = null)
        {
            var d = Device.Dialogs.LastOrDefault();
            string cover = Device.PendingRequest != null ? "the permission request"
                : d != null && (target == null || target != d.ContentView) ? "the dialog " + d.Title : null;
            if (cover != null) Device.Print("blocked: " + cover + " covers the screen");
            return cover != null;
        }

        public static void Tap(string id) => Ui(() =>
        {
            if (id == "overlay") { Touch(0, 0); return; }
            var v = Find(id);
            if (v == null || Blocked(v)) return;
            if (!v.Enabled) Device.Print(id + " is disabled");
            else v.PerformClick();
        });

        public static void Check(string id, bool on) => Ui(() => { if (Find(id) is CompoundButton b && !Blocked(b) && b.Enabled) b.Checked = on; });
        /// <summary>
        /// There is no Enabled check here, unlike Tap and Check, so a disabled Spinner still takes
        /// a selection that a person could not make on a device.
        /// </summary>
        public static void Pick(string id, int position) => Ui(() => { if (Find(id) is Spinner s && !Blocked(s)) s.SetSelection(position); });
        /// <summary>
        /// The text is set even on a disabled EditText, which a person on a device cannot type
        /// into.
        /// </summary>
        public static void Type(string id, string text) => Ui(() => { if (Find(id) is EditText e && !Blocked(e)) e.Text = text; });

        public static void Press(string label) => Ui(() =>
        {
            var d = Device.Dialogs.LastOrDefault();
            if (d == null) { Device.Print("no dialog"); return; }
            if (Device.PendingRequest != null) { Blocked(); return; }
            var b = d.Buttons.FirstOrDefault(x => x.label == label);
            int item = Array.IndexOf(d.Items ?? new string[0], label);
            if (b.label == null && item < 0) { Device.Print("no " + label + " in the dialog"); return; }
            if (b.label != null) b.handler?.Invoke(d, new Android.Content.DialogClickEventArgs(b.which));
            else d.ItemClick?.Invoke(d, new Android.Content.DialogClickEventArgs(item));
            d.Dismiss();
        });

        public static void Back() => Ui(() =>
        {
            var d = Device.Dialogs.LastOrDefault();
            if (Device.PendingRequest != null) Blocked();
            else if (d != null) { if (d.Cancelable) d.Dismiss(); else Device.Print("the dialog cannot be cancelled"); }
            else if (Activities.Pages.Count > 0) Activities.Return(false);
            else if (Activities.InFront) Activities.Top?.OnBackPressed();
        });

        public static void Answer(bool allow) => Ui(() => Device.AnswerPermissions(allow));
        public static void Return(bool ok) => Ui(() => Activities.Return(ok));
        public static void Gps(bool on) => Ui(() => Device.GpsOn = on);
        public static void Overlay(bool on) => Ui(() => Device.OverlayAllowed = on);
        /// <summary>
        /// Only the flag changes here, while on a device turning the screen off also pauses and
        /// stops the visible activity.
        /// </summary>
        public static void Power(bool on) => Ui(() => Device.ScreenOn = on);

        public static void Fix(double lat, double lon, double kmh, float bearing, float accuracy) => Ui(() =>
        {
            if (!Device.GpsOn) return;
            var l = new Android.Locations.Location("gps")
            {
                Latitude = lat, Longitude = lon, Speed = (float)(kmh / 3.6), Bearing = bearing, Accuracy = accuracy,
                Time = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            };
            List<Android.Locations.ILocationListener> listeners;
            lock (Android.Locations.LocationManager.Listeners) listeners = Android.Locations.LocationManager.Listeners.ToList();
            foreach (var listener in listeners) listener.OnLocationChanged(l);
        });

        public static void Light(float lux) => Ui(() =>
        {
            foreach (var l in Android.Hardware.SensorManager.Listeners.ToList())
                l.OnSensorChanged(new Android.Hardware.SensorEvent(Android.Hardware.SensorManager.Light, new[] { lux }));
        });

        public static void Notification() => Ui(() =>
        {
            Android.App.Notification n;
            lock (Device.Notifications) n = Device.Notifications.Values.LastOrDefault();
            if (n == null) Device.Print("no notification"); else n.ContentIntent?.Send();
        });

        public static void Drag(int dx, int dy) => Ui(() => Touch(dx, dy));

        /// <summary>A finger down on the overlay, moved by dx, dy, and lifted.</summary>
        static void Touch(int dx, int dy)
        {
            if (Device.Overlays.Count == 0) { Device.Print("no overlay"); return; }
            var (view, lp) = Device.Overlays[^1];
            float x = lp.X + 10, y = lp.Y + 10;
            view.DispatchTouch(new MotionEvent(MotionEventActions.Down, 10, 10, x, y));
            if (dx != 0 || dy != 0) view.DispatchTouch(new MotionEvent(MotionEventActions.Move, 10, 10, x + dx, y + dy));
            view.DispatchTouch(new MotionEvent(MotionEventActions.Up, 10, 10, x + dx, y + dy));
        }

        /// <summary>The top activity's fragment of this type, if it has one.</summary>
        static T Added<T>() where T : AndroidX.Fragment.App.Fragment => ((Activities.Top as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.Added.OfType<T>().FirstOrDefault());

        static GoogleMap Map() => Added<SupportMapFragment>()?.Map;

        public static void Marker(string tag) => Ui(() =>
        {
            var map = Map();
            var m = map?.Markers.FirstOrDefault(k => k.Visible && k.Tag?.ToString() == tag);
            if (m == null) Device.Print("no marker " + tag); else if (!Blocked()) map.TapMarker(m);
        });

        public static void MapTap(double lat, double lon) => Ui(() =>
        {
            if (Map() == null) Device.Print("no map"); else if (!Blocked()) Map().Tap(new LatLng(lat, lon));
        });

        /// <summary>A tap, or a long press, on the shown info window of marker TAG.</summary>
        public static void Info(string tag, bool longPress) => Ui(() =>
        {
            var map = Map();
            var m = map?.Markers.FirstOrDefault(k => k.Visible && k.InfoShown && k.Tag?.ToString() == tag);
            if (m == null) Device.Print("no info window of marker " + tag); else if (!Blocked()) map.TapInfoWindow(m, longPress);
        });

        /// <summary>Turns street view to a bearing, or (with a point) moves it there.</summary>
        public static void Street(float bearing, LatLng point) => Ui(() =>
        {
            var p = Added<SupportStreetViewPanoramaFragment>()?.Panorama;
            if (p?.Position == null) Device.Print("no street view");
            else if (Blocked()) return;
            else if (point != null) p.SetPosition(point);
            else p.AnimateTo(new StreetViewPanoramaCamera(p.PanoramaCamera.Zoom, p.PanoramaCamera.Tilt, bearing), 0);
        });
    }
}
