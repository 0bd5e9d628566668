// Stand-in for Google Play services maps: a map that keeps its camera and markers (no renderer)
// and a street-view panorama that reports its position and camera changes, as the real ones do,
// posted to the UI thread. The device's `marker`, `map`, `info` and `street` commands touch them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject { void OnMapReady(GoogleMap googleMap); }
    public interface IOnStreetViewPanoramaReadyCallback : Android.Runtime.IJavaObject { void OnStreetViewPanoramaReady(StreetViewPanorama panorama); }

    public class UiSettings : Java.Lang.Object { public bool ZoomControlsEnabled { get; set; } }

    public class CameraUpdate : Java.Lang.Object { internal CameraPosition Position; }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate { Position = position };
    }

    public class GoogleMap : Java.Lang.Object
    {
        internal readonly List<Marker> Markers = new List<Marker>();
        IOnCameraChangeListener cameraListener;

        /// <summary>
        /// The value is only stored here, whereas the real map throws SecurityException when
        /// location permission is not granted.
        /// </summary>
        public bool MyLocationEnabled { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0);

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<InfoWindowLongClickEventArgs> InfoWindowLongClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var m = new Marker(options, this);
            Markers.Add(m);
            return m;
        }

        public void Clear() => Markers.Clear();

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Position;
            Device.Ui.Post(() => cameraListener?.OnCameraChange(CameraPosition));
        }

        public void SetOnCameraChangeListener(IOnCameraChangeListener listener) => cameraListener = listener;

        internal void TapMarker(Marker m) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(true, m));
        internal void Tap(LatLng point)
        {
            Markers.ForEach(k => k.InfoShown = false);
            MapClick?.Invoke(this, new MapClickEventArgs(point));
        }
        internal void TapInfoWindow(Marker m, bool longPress)
        {
            if (longPress) InfoWindowLongClick?.Invoke(this, new InfoWindowLongClickEventArgs(m));
            else InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(m));
        }

        public interface IOnCameraChangeListener : Android.Runtime.IJavaObject { void OnCameraChange(CameraPosition position); }

        public class MapClickEventArgs : EventArgs { public MapClickEventArgs(LatLng point) { Point = point; } public LatLng Point { get; } }
        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker) { Handled = handled; Marker = marker; }
            public bool Handled { get; set; }
            public Marker Marker { get; }
        }
        public class InfoWindowClickEventArgs : EventArgs { public InfoWindowClickEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
        public class InfoWindowLongClickEventArgs : EventArgs { public InfoWindowLongClickEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
    }

    public class StreetViewPanorama : Java.Lang.Object
    {
        IOnStreetViewPanoramaChangeListener changeListener;
        IOnStreetViewPanoramaCameraChangeListener cameraListener;

        internal LatLng Position;
        public StreetViewPanoramaCamera PanoramaCamera { get; private set; } = new StreetViewPanoramaCamera(0, 0, 0);

        /// <summary>
        /// Reports exactly the given position, whereas the real panorama reports the nearest
        /// panorama it finds, or null when there is none.
        /// </summary>
        public void SetPosition(LatLng position)
        {
            Position = position;
            Device.Ui.Post(() => changeListener?.OnStreetViewPanoramaChange(new StreetViewPanoramaLocation(position)));
        }

        /// <summary>
        /// The duration is ignored: the camera changes at once and one change is reported, whereas
        /// the real panorama animates.
        /// </summary>
        public void AnimateTo(StreetViewPanoramaCamera camera, long duration)
        {
            PanoramaCamera = camera;
            Device.Ui.Post(() => cameraListener?.OnStreetViewPanoramaCameraChange(camera));
        }

        public void SetOnStreetViewPanoramaChangeListener(IOnStreetViewPanoramaChangeListener listener) => changeListener = listener;
        public void SetOnStreetViewPanoramaCameraChangeListener(IOnStreetViewPanoramaCameraChangeListener listener) => cameraListener = listener;

        public interface IOnStreetViewPanoramaChangeListener : Android.Runtime.IJavaObject { void OnStreetViewPanoramaChange(StreetViewPanoramaLocation location); }
        public interface IOnStreetViewPanoramaCameraChangeListener : Android.Runtime.IJavaObject { void OnStreetViewPanoramaCameraChange(StreetViewPanoramaCamera camera); }
    }

    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        internal readonly GoogleMap Map = new GoogleMap();
        /// <summary>
        /// Returns an empty FrameLayout here, whereas the real fragment's view draws the map.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new FrameLayout(Context);
        public void GetMapAsync(IOnMapReadyCallback callback) => Device.Ui.Post(() => callback.OnMapReady(Map));
    }

    public class SupportStreetViewPanoramaFragment : AndroidX.Fragment.App.Fragment
    {
        internal readonly StreetViewPanorama Panorama = new StreetViewPanorama();
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new FrameLayout(Context);
        public void GetStreetViewPanoramaAsync(IOnStreetViewPanoramaReadyCallback callback) => Device.Ui.Post(() => callback.OnStreetViewPanoramaReady(Panorama));
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given, whereas the real LatLng clamps latitude to -90..90 and wraps
        /// longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => $"{Latitude:0.######},{Longitude:0.######}";
    }

    public class BitmapDescriptor : Java.Lang.Object { internal string Name; }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor { Name = "hue " + hue };
        /// <summary>
        /// The image is ignored, so every bitmap icon is named only "bitmap".
        /// </summary>
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor { Name = "bitmap" };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal BitmapDescriptor Icon;
        internal LatLng Position;
        internal string Title, Snippet;
        internal float Rotation;
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        /// <summary>
        /// Alpha and anchor are ignored here, unlike the real MarkerOptions, which keeps them.
        /// </summary>
        public MarkerOptions SetAlpha(float alpha) => this;
        public MarkerOptions Anchor(float u, float v) => this;
        public MarkerOptions SetRotation(float rotation) { Rotation = rotation; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        BitmapDescriptor icon;
        readonly GoogleMap map;
        internal bool InfoShown;

        internal Marker(MarkerOptions o, GoogleMap map)
        {
            this.map = map;
            icon = o.Icon; Position = o.Position; Title = o.Title; Snippet = o.Snippet; Rotation = o.Rotation;
        }

        public object Tag { get; set; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public float Rotation { get; set; }
        public bool Visible { get; set; } = true;
        public void SetIcon(BitmapDescriptor icon) => this.icon = icon;
        /// <summary>The map shows one info window at a time.</summary>
        public void ShowInfoWindow()
        {
            // The info window is shown here even when the marker is not Visible, whereas the real
            // map shows one only for a visible marker.
            map.Markers.ForEach(k => k.InfoShown = false);
            InfoShown = true;
        }
        public void HideInfoWindow() => InfoShown = false;

        internal string Describe() =>
            $"marker {Tag ?? "-"} @{Position} {icon?.Name}{(Rotation != 0 ? " rotation " + Rotation : "")}{(Title == null ? "" : " | " + Title + " | " + Snippet)}{(InfoShown ? " (info shown)" : "")}";
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float bearing) { Target = target; Zoom = zoom; Bearing = bearing; }
        public LatLng Target { get; }
        public float Zoom { get; }
        public float Bearing { get; }

        public static Builder InvokeBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            LatLng target = new LatLng(0, 0);
            float zoom, bearing;
            public Builder Target(LatLng location) { target = location; return this; }
            public Builder Zoom(float value) { zoom = value; return this; }
            public Builder Bearing(float value) { bearing = value; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom, bearing);
        }
    }

    public class StreetViewPanoramaLocation : Java.Lang.Object
    {
        public StreetViewPanoramaLocation(LatLng position) { Position = position; }
        public LatLng Position { get; }
    }

    public class StreetViewPanoramaCamera : Java.Lang.Object
    {
        public StreetViewPanoramaCamera(float zoom, float tilt, float bearing) { Zoom = zoom; Tilt = tilt; Bearing = bearing; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }

        public class Builder : Java.Lang.Object
        {
            float zoom, tilt, bearing;
            public Builder Zoom(float value) { zoom = value; return this; }
            public Builder Tilt(float value) { tilt = value; return this; }
            public Builder Bearing(float value) { bearing = value; return this; }
            public StreetViewPanoramaCamera Build() => new StreetViewPanoramaCamera(zoom, tilt, bearing);
        }
    }
}
