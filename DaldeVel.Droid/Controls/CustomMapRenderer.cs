/*
 * Draws a CustomMap with Google Maps on Android, adding one polyline built from the element's
 * coordinates, color and thickness, and a custom marker icon for each pin type. OnElementChanged
 * stores the element and asks for the native map asynchronously. OnMapReady stores the GoogleMap,
 * hooks marker and info-window clicks, and draws the line. Changes to the three polyline
 * properties redraw it, and UpdatePolyLine replaces the previous line instead of stacking another.
 * Drawing waits for both the map and the coordinates, so whichever of element setup or map
 * readiness comes last draws the first line.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DaldeVel.Controls;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;

using Xamarin.Forms.Platform.Android;
using System;
using System.Collections.Generic;
using static Android.Gms.Maps.GoogleMap;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomMap), typeof(DaldeVel.Droid.Controls.CustomMapRenderer))]
namespace DaldeVel.Droid.Controls
{
    public class CustomMapRenderer : MapRenderer, IOnMapReadyCallback
    {
        GoogleMap map;
        CustomMap customMap;
        /// <summary>
        /// Holds the one line currently on the map, so the next redraw can remove it first.
        /// </summary>
        Polyline polyline;
        List<Marker> markers;

        public CustomMapRenderer(Android.Content.Context context) : base(context)
        {
            markers = new List<Marker>();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                customMap = e.NewElement as CustomMap;
                // The map arrives later through OnMapReady; until then map is null and
                // UpdatePolyLine draws nothing.
                Control.GetMapAsync(this);
            }

            // Runs on every element change, but it only draws while an element is attached, once
            // map and the coordinates are set.
            UpdatePolyLine();
        }

        protected override void OnMapReady(GoogleMap googleMap)
        {
            base.OnMapReady(googleMap);

            map = googleMap;

            // Together these make a tap on a marker open its info window and a tap on the window
            // close it.
            map.MarkerClick += Map_MarkerClick;
            map.InfoWindowClick += Map_InfoWindowClick;

            UpdatePolyLine();
        }

        private void Map_MarkerClick(object sender, MarkerClickEventArgs e)
        {
            e.Marker.ShowInfoWindow();
        }

        private void Map_InfoWindowClick(object sender, InfoWindowClickEventArgs e)
        {
            e.Marker.HideInfoWindow();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
                return;

            // Only these three properties lead to a redraw; any other property change leaves the
            // line as it is.
            if (e.PropertyName == CustomMap.PolylineCoordinatesProperty.PropertyName || e.PropertyName == CustomMap.PolylineColorProperty.PropertyName || e.PropertyName == CustomMap.PolylineThicknessProperty.PropertyName)
                UpdatePolyLine();
        }
        void UpdatePolyLine()
        {
            if (map != null && Element != null && ((CustomMap)Element).PolylineCoordinates != null)
            {
                // Without this removal, each coordinate or style change would leave the old line
                // visible under the new one.
                if (polyline != null)
                {
                    polyline.Remove();
                    polyline.Dispose();
                }

                PolylineOptions polylineOptions = new PolylineOptions();
                polylineOptions.InvokeColor(((CustomMap)Element).PolylineColor.ToAndroid());
                // The bindable thickness is narrowed to float, which is what the native width
                // setter takes.
                polylineOptions.InvokeWidth((float)((CustomMap)Element).PolylineThickness);
                foreach (var position in ((CustomMap)Element).PolylineCoordinates)
                {
                    polylineOptions.Add(new Android.Gms.Maps.Model.LatLng(position.Latitude, position.Longitude));
                }

                polyline = map.AddPolyline(polylineOptions);
            }
        }

        /// <summary>
        /// The base renderer calls this for each pin. SavedPin gets store.png, SearchResult gets
        /// cap.png, and every other type gets casa.png, all loaded from the app's assets.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            marker.SetPosition(new Android.Gms.Maps.Model.LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            System.Console.WriteLine($"Tipo do PIN: {pin.Type}");
            switch (pin.Type)
            {
                case PinType.SavedPin:
                    marker.SetIcon(BitmapDescriptorFactory.FromAsset("store.png"));
                    break;
                case PinType.SearchResult:
                    marker.SetIcon(BitmapDescriptorFactory.FromAsset("cap.png"));
                    break;
                default:
                    marker.SetIcon(BitmapDescriptorFactory.FromAsset("casa.png"));
                    break;
            }
            return marker;
        }
    }
}
