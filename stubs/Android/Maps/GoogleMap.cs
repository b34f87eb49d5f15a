// Stands for Google Play services' maps (Android.Gms.Maps, Android.Gms.Maps.Model): the map view
// and the GoogleMap it hands out, which keeps its markers, polylines and camera and raises the
// marker and info-window clicks the phone makes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Stand;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView
    {
        readonly GoogleMap map = new GoogleMap();

        /// <summary>
        /// The context is ignored here, and unlike Android's MapView no OnCreate or other lifecycle
        /// call has to be forwarded before the map is handed out.
        /// </summary>
        public MapView(Context context) { }

        /// <summary>The map comes later on the main thread, as on Android.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Phone.OnMain(() => callback.OnMapReady(map), later: true);
    }

    public class GoogleMap
    {
        /// <summary>
        /// Android's GoogleMap keeps no list of its markers or polylines that can be read back;
        /// this stub exposes them.
        /// </summary>
        readonly List<Marker> markers = new List<Marker>();
        readonly List<Polyline> polylines = new List<Polyline>();

        public IReadOnlyList<Marker> Markers => markers;
        public IReadOnlyList<Polyline> Polylines => polylines;

        /// <summary>The camera's centre; null before the first move.</summary>
        public LatLng CameraTarget { get; private set; }

        /// <summary>Metres from the centre to the nearer edge of the view.</summary>
        public double CameraRadius { get; private set; }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(this, options);
            polylines.Add(polyline);
            return polyline;
        }

        internal void Remove(Marker marker) => markers.Remove(marker);
        internal void Remove(Polyline polyline) => polylines.Remove(polyline);

        internal void MoveCamera(LatLng target, double radiusMeters)
        {
            CameraTarget = target;
            CameraRadius = radiusMeters;
        }

        /// <summary>The user taps a marker: the listeners decide (Handled); unhandled, or with no
        /// listener, the map shows its info window.</summary>
        public void ClickMarker(Marker marker) => Phone.OnMain(() =>
        {
            var handler = MarkerClick;
            var args = new MarkerClickEventArgs(handler != null, marker);
            handler?.Invoke(this, args);
            // On Android an unhandled click also moves the camera to centre the marker, and the
            // info window opens only when the marker has a title; here the camera stays put and
            // the window opens regardless.
            if (!args.Handled) marker.ShowInfoWindow();
            return 0;
        });

        public void ClickInfoWindow(Marker marker) => Phone.OnMain(() =>
        {
            InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
            return 0;
        });

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }
            public Marker Marker { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }

            public Marker Marker { get; }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        /// <summary>
        /// Both values are stored as given, whereas Android's LatLng clamps latitude to -90..90 and
        /// wraps longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(string assetName) { AssetName = assetName; }

        public string AssetName { get; }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>An image from the app's assets folder, by file name.</summary>
        public static BitmapDescriptor FromAsset(string assetName) => new BitmapDescriptor(assetName);
    }

    public class MarkerOptions
    {
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            IconAsset = options.Icon?.AssetName;
        }

        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }

        /// <summary>The asset file of the marker's icon; null = the default pin.</summary>
        public string IconAsset { get; }

        public bool IsInfoWindowShown { get; private set; }

        /// <summary>One info window at a time, as on Android.</summary>
        public void ShowInfoWindow()
        {
            foreach (var m in map.Markers) m.IsInfoWindowShown = false;
            IsInfoWindowShown = true;
        }

        public void HideInfoWindow() => IsInfoWindowShown = false;

        public void Remove() => map.Remove(this);
    }

    public class PolylineOptions
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        internal int Color = unchecked((int)0xff000000);
        internal float Width = 10;

        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
    }

    public class Polyline : IDisposable
    {
        readonly GoogleMap map;

        internal Polyline(GoogleMap map, PolylineOptions options)
        {
            this.map = map;
            Points = options.Points.ToArray();
            Color = options.Color;
            Width = options.Width;
        }

        public IReadOnlyList<LatLng> Points { get; }

        /// <summary>ARGB.</summary>
        public int Color { get; }
        public float Width { get; }

        public void Remove() => map.Remove(this);

        public void Dispose() { }
    }
}
