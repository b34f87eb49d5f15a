// Stands for Xamarin.Forms.Maps' Android platform (FormsMaps, MapRenderer): the renderer that
// puts a Forms Map on a Google map view, its pins as markers and its region as the camera.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Both arguments are ignored and only the flag is set; the real Init also initializes the
        /// Google Maps SDK with the activity.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : IVisualElementRenderer, IOnMapReadyCallback
    {
        readonly Context context;
        readonly Dictionary<Pin, Marker> markers = new Dictionary<Pin, Marker>();

        public MapRenderer(Context context) { this.context = context; }

        public Map Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public MapView Control { get; private set; }

        /// <summary>The Google map once it is ready; null before.</summary>
        public GoogleMap NativeMap { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= ElementPropertyChanged;
            Element = (Map)element;
            Element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<Map>(old, Element));
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (e.OldElement != null) e.OldElement.Pins.CollectionChanged -= PinsChanged;
            if (e.NewElement == null) return;
            if (Control == null)
            {
                Control = new MapView(context);
                Control.GetMapAsync(this);
            }
            e.NewElement.Pins.CollectionChanged += PinsChanged;
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In this stub the camera follows changes of VisibleRegion; in Xamarin.Forms.Maps the
            // renderer moves it on the Map's MoveToRegion request and writes camera moves back
            // into VisibleRegion.
            if (e.PropertyName == nameof(Map.VisibleRegion)) MoveToRegion();
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        protected virtual void OnMapReady(GoogleMap map)
        {
            if (NativeMap == map) return;
            NativeMap = map;
            MoveToRegion();
            PinsChanged(Element.Pins, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions()
            .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
            .SetTitle(pin.Label)
            .SetSnippet(pin.Address);

        void MoveToRegion()
        {
            var region = Element?.VisibleRegion;
            if (NativeMap == null || region == null) return;
            NativeMap.MoveCamera(new LatLng(region.Center.Latitude, region.Center.Longitude), region.Radius.Meters);
        }

        void PinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null) return;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var m in markers.Values) m.Remove();
                markers.Clear();
            }
            foreach (Pin pin in e.OldItems ?? new Pin[0])
                if (markers.Remove(pin, out var marker)) marker.Remove();
            foreach (Pin pin in e.Action == NotifyCollectionChangedAction.Reset ? Element.Pins : e.NewItems ?? new Pin[0])
                markers[pin] = NativeMap.AddMarker(CreateMarker(pin));
        }
    }
}
