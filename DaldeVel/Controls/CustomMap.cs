/*
 * A Xamarin.Forms map control that turns a bound delivery into pins, a decoded route polyline and
 * a camera region, and can pass the same stops to an external Google Maps directions URL. Setting
 * Delivery triggers GeneratePolylineCoordinatesInner, which clears and re-adds pins, decodes the
 * delivery's encoded route into PolylineCoordinates and then fits the camera. Pin edits and camera
 * moves go through a static instance, which is the first map constructed since the last
 * clearCustomMapInstance call and not necessarily the map whose Delivery changed. UseMap
 * dispatches the open, focus and draw actions, and OnTap raises Tapped for whoever reports taps.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using DaldeVel.Models;
using DaldeVel.ViewModels;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Map = Xamarin.Forms.Maps.Map;

namespace DaldeVel.Controls
{
    public class CustomMap : Map
    {

        /// <summary>
        /// Changing the delivery recomputes pins, polyline and camera through
        /// OnDeliveryPropertyChanged; the other bindable properties have no change callback, so
        /// setting them runs no code in this class.
        /// </summary>
        public static readonly BindableProperty DeliveryProperty =
            BindableProperty.Create(propertyName: "Delivery", returnType: typeof(DeliveryHome), declaringType: typeof(CustomMap), defaultValue: null, propertyChanged: OnDeliveryPropertyChanged);

        /// <summary>
        /// Stays null until a non-null Delivery is set; after that it holds the decoded route
        /// points, which may be an empty list.
        /// </summary>
        public static readonly BindableProperty PolylineCoordinatesProperty =
            BindableProperty.Create(propertyName: "PolylineCoordinates", returnType: typeof(List<GeoPosition>), declaringType: typeof(CustomMap), defaultValue: null);

        public static readonly BindableProperty PolylineColorProperty =
            BindableProperty.Create(propertyName: "PolylineColor", returnType: typeof(Color), declaringType: typeof(CustomMap), defaultValue: Color.Red);

        public static readonly BindableProperty PolylineThicknessProperty =
            BindableProperty.Create(propertyName: "PolylineThickness", returnType: typeof(double), declaringType: typeof(CustomMap), defaultValue: 5.0);

        /// <summary>
        /// None leaves the camera alone after a redraw unless focus is forced; OnPolyline fits it
        /// to the delivery's addresses on every redraw.
        /// </summary>
        public static readonly BindableProperty CameraFocusParameterProperty =
            BindableProperty.Create(propertyName: "CameraFocusParameter", returnType: typeof(CameraFocusReference), declaringType: typeof(CustomMap), defaultValue: CameraFocusReference.None);


        public DeliveryHome Delivery
        {
            get { return (DeliveryHome)GetValue(DeliveryProperty); }
            set { SetValue(DeliveryProperty, value); }
        }

        public List<GeoPosition> PolylineCoordinates
        {
            get { return (List<GeoPosition>)GetValue(PolylineCoordinatesProperty); }
            set { SetValue(PolylineCoordinatesProperty, value); }
        }

        // Defines the color of the Polyline object
        public Color PolylineColor
        {
            get { return (Color)GetValue(PolylineColorProperty); }
            set { SetValue(PolylineColorProperty, value); }
        }

        // Defines the thickness of the Polyline object
        public double PolylineThickness
        {
            get { return (double)GetValue(PolylineThicknessProperty); }
            set { SetValue(PolylineThicknessProperty, value); }
        }

        // Defines what determines the camera focus reference
        public CameraFocusReference CameraFocusParameter
        {
            get { return (CameraFocusReference)GetValue(CameraFocusParameterProperty); }
            set { SetValue(CameraFocusParameterProperty, value); }
        }

        public List<Position> PolylineSteps;

        /**
         * default constructor
         **/
        public CustomMap()
        {
            PolylineSteps = new List<Position>();
            // Registers this map as the shared instance only if none is held yet; a later map does
            // not replace it until clearCustomMapInstance runs.
            getCustomMapInstance(this);
        }

        private static CustomMap customMapInstance;
        
        /// <summary>
        /// Releasing the instance lets the next constructed map become the one whose pins and
        /// region the static methods change.
        /// </summary>
        public static void clearCustomMapInstance()
        {
            customMapInstance = null;
        }

        /**
         * Retrive the singleton instance
         **/
        public static CustomMap getCustomMapInstance(CustomMap instance = null)
        {
            // Stores the argument only when nothing is held, so the first map wins; calling with
            // no argument before any map exists returns null.
            if (customMapInstance == null)
            {
                customMapInstance = instance;
            }

            return customMapInstance;
        }

        public static void OnDeliveryPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Runs on every Delivery change, including a change to null, in which case the
            // regeneration does nothing.
            CustomMap map = (CustomMap)bindable;

            map.GeneratePolylineCoordinatesInner();
        }

        // event alert the ViewModel for any changes on the Polyline
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Rebuilds pins and PolylineCoordinates from Delivery; a null Delivery leaves pins,
        /// coordinates and camera as they are.
        /// </summary>
        public void GeneratePolylineCoordinatesInner()
        {
            if (Delivery != null)
            {
                PolylineCoordinates = GeneratePolylineCoordinates(Delivery);

                // The notification carries the name of the bindable field, not of the property,
                // and both it and the forced focus happen only when this class's own
                // PropertyChanged event has subscribers.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PolylineCoordinatesProperty)));
                    this.UseMap(ActionMap.Focus);
                }

                // Fits the camera again only under OnPolyline, so with subscribers and OnPolyline
                // the camera is moved twice.
                CoverFieldOfFocus();
            }
        }

        public void UseMap(ActionMap action)
        {
            switch (action)
            {
                case ActionMap.Open:
                    OpenMap();
                    break;
                case ActionMap.Focus:
                    // Focus forces the fit regardless of CameraFocusParameter; any exception, such
                    // as one from a missing Delivery, is logged and does not reach the caller.
                    try
                    {
                        CoverFieldOfFocus(true);
                    }catch(Exception e)
                    {
                        Console.WriteLine($"Erro ao focar o mapa {e}");
                    }

                    break;
                case ActionMap.Draw:
                    GeneratePolylineCoordinatesInner();
                    break;
            }
        }

        /// <summary>
        /// Opens a directions URL whose origin is the device's current location, whose waypoints
        /// are all addresses but the last and whose destination is the last address; it stops with
        /// an alert when there is no delivery, fewer than two addresses or no location.
        /// </summary>
        async void OpenMap()
        {
            if (Delivery?.Addresses == null)
            {
                await BaseViewModel.DisplayAlert("Ooops", "Sem entrega ativa no momento");
                return;
            }

            if (Delivery.Addresses.Count < 2)
            {
                await BaseViewModel.DisplayAlert("GALNEVEX Delivery", "Sem pontos suficientes para abrir o Maps");
                return;
            }

            var location = await BaseViewModel.GetLocation();

            // GetLocation's first item serves as the success flag and its second holds the
            // coordinates.
            if (!location.Item1)
            {
                await BaseViewModel.DisplayAlert("GALNEVEX Delivery", "Falha ao obter sua localiação, tente novamente");
                return;
            }

            string uri = "https://www.google.com/maps/dir/?api=1&origin=";
            // ToString follows the current culture, so a decimal comma such as -23,5 becomes the
            // dot the URL needs; the comma between latitude and longitude is appended afterwards
            // and stays.
            uri += location.Item2.Latitude.ToString().Replace(',', '.') + "," + location.Item2.Longitude.ToString().Replace(',', '.');
            uri += "&waypoints=";

            for (int i = 0; i < Delivery.Addresses.Count; i++)
            {
                if (i == Delivery.Addresses.Count - 1)
                {
                    // The trailing separator of the last waypoint is removed before the
                    // destination is written: with addresses A, B, C the text goes from
                    // waypoints=A|B| to waypoints=A|B&destination=C, and with exactly two it is
                    // waypoints=A&destination=B.
                    uri = uri.Remove(uri.Length - 1);
                    uri += "&destination=" + Delivery.GetAddress(i).Latitude.ToString().Replace(',', '.') + ","
                        + Delivery.GetAddress(i).Longitude.ToString().Replace(',', '.');
                    continue;
                }

                uri += Delivery.GetAddress(i).Latitude.ToString().Replace(',', '.') + "," + Delivery.GetAddress(i).Longitude.ToString().Replace(',', '.') + "|";
            }

            uri += "&travelmode=driving";

            await Launcher.TryOpenAsync(new Uri(uri));
        }

        /// <summary>
        /// Builds the same URL as OpenMap for an explicit list, joining waypoints instead of
        /// trimming a separator. There is no minimum count: one address yields only a destination,
        /// and an empty list leaves destination empty, so the URL has just origin and travel mode.
        /// </summary>
        public static async void OpenRoute(List<DeliveryAddress> route) 
        {
            var location = await BaseViewModel.GetLocation();

            if (!location.Item1)
            {
                await BaseViewModel.DisplayAlert("GALNEVEX Delivery", "Falha ao obter sua localiação, tente novamente");
                return;
            }

            string uri = "https://www.google.com/maps/dir/?api=1&origin=";
            uri += location.Item2.Latitude.ToString().Replace(',', '.') + "," + location.Item2.Longitude.ToString().Replace(',', '.');

            List<string> waypoints = new List<string>();
            string destination = "";

            for (int i = 0; i < route.Count; i++)
            {
                if (i != route.Count - 1)
                {
                    waypoints.Add(route[i].Latitude.ToString().Replace(',', '.') + "," + route[i].Longitude.ToString().Replace(',', '.'));
                    continue;
                }

                destination = "&destination=" +  route[i].Latitude.ToString().Replace(',', '.') + "," + route[i].Longitude.ToString().Replace(',', '.');
            }

            // Skipping the parameter when there is a single stop keeps an empty waypoints value
            // out of the URL.
            if(waypoints.Count > 0)
            {
                uri += "&waypoints=" + String.Join("|", waypoints);
            }

            uri += destination + "&travelmode=driving";

            await Launcher.TryOpenAsync(new Uri(uri));
        }

        /// <summary>
        /// A plain latitude and longitude pair; the parameterless constructor gives 0, 0.
        /// </summary>
        public class GeoPosition
        {
            public GeoPosition()
            {
                Latitude = 0;
                Longitude = 0;
            }

            /// <summary>Construct a new GeoPosition with the specified latitude and longitude</summary>
            /// <param name="latitude">The latitude part of the geo position</param>
            /// <param name="longitude">The longitude part of the geo position</param>
            public GeoPosition(double latitude, double longitude)
            {
                Latitude = latitude;
                Longitude = longitude;
            }

            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        /// <summary>
        /// Replaces the shared map's pins with one per address and returns the points decoded from
        /// the delivery's encoded Route, so the line follows that route rather than joining the
        /// pins. With fewer than two addresses the pins are still cleared and an empty list comes
        /// back, even if Route has content.
        /// </summary>
        public static List<GeoPosition> GeneratePolylineCoordinates(Delivery delivery)
        {
            // Add all coordinates
            var geoPositions = new List<GeoPosition>();

            getCustomMapInstance().Pins.Clear();

            if (delivery.Addresses.Count < 2)
            {
                return geoPositions;
            }

            foreach (var item in delivery.Addresses)
            {
                // Position 0 is shown as a saved pin and every other stop as a place; StyleId
                // keeps the position as text.
                getCustomMapInstance().Pins.Add(new Pin()
                {
                    Label = $"ID:{item.Id_entrega}\n{item.Posicao}: {item.EnderecoF}",
                    Position = new Position(item.Latitude, item.Longitude),
                    StyleId = $"{item.Posicao}",
                    Type = (item.Posicao == 0) ? PinType.SavedPin : PinType.Place
                }) ;
            }

            geoPositions.AddRange(Decode(delivery.Route));

            return geoPositions;

        }
        /// <summary>
        /// Decodes an encoded polyline: each value is a run of characters offset by 63 carrying 5
        /// bits each, low bits first, with 0x20 marking that more follow. A set low bit means
        /// negative, taken as the complement of the rest, and values are deltas added to running
        /// sums. Null or empty input gives an empty list. Example: "A@" reads 'A' as 2, so latitude
        /// +1, and '@' as 1, so longitude -1, giving (0.00001, -0.00001).
        /// </summary>
        public static List<GeoPosition> Decode(string encodedPoints)
        {
            if (string.IsNullOrEmpty(encodedPoints))
            {
                return new List<GeoPosition>();
            }

            char[] arrQuery = encodedPoints.ToCharArray();

            int iSubIndex = 0;
            int iSubLatitude = 0;
            int iSubLongitude = 0;

            int iHexCutter;
            int iHexSum;
            int iHexShifter;

            List<GeoPosition> decodedRoutes = new List<GeoPosition>();

            while (iSubIndex < arrQuery.Length)
            {
                iHexSum = 0;
                iHexShifter = 0;

                // recuperar os valores hex
                do
                {
                    iHexCutter = arrQuery[iSubIndex++] - 63;
                    iHexSum |= (iHexCutter & 0x1f) << iHexShifter;
                    iHexShifter += 5;
                } while (iHexCutter >= 0x20 && iSubIndex < arrQuery.Length);

                // If the latitude used the last character there is no longitude to read, so that
                // lone latitude is dropped.
                if (iSubIndex >= arrQuery.Length) break;

                iSubLatitude += (iHexSum & 1) == 1 ? ~(iHexSum >> 1) : (iHexSum >> 1);

                iHexSum = 0;
                iHexShifter = 0;

                do
                {
                    iHexCutter = arrQuery[iSubIndex++] - 63;
                    iHexSum |= (iHexCutter & 0x1f) << iHexShifter;
                    iHexShifter += 5;
                } while (iHexCutter >= 0x20 && iSubIndex < arrQuery.Length);

                // A longitude cut off mid-run at the end of the string is discarded; one that ends
                // exactly on the last character is kept.
                if (iSubIndex >= arrQuery.Length && iHexCutter >= 0x20) break;

                iSubLongitude += (iHexSum & 1) == 1 ? ~(iHexSum >> 1) : (iHexSum >> 1);

                // The sums stay integer counts of 1e-5 degrees and are converted only when a point
                // is emitted, e.g. 3852 becomes 0.03852.
                decodedRoutes.Add(new GeoPosition(Convert.ToDouble(iSubLatitude) / 1e5, Convert.ToDouble(iSubLongitude) / 1e5));

            }

            return decodedRoutes;
        }

        /// <summary>
        /// Fits the camera to the delivery's addresses only under OnPolyline or when focus is
        /// forced. Without addresses there is nothing to fit, and the camera stays.
        /// </summary>
        void CoverFieldOfFocus(bool focus = false)
        {
            // Needs Delivery and its Addresses to be non-null. The region centers on the middle of
            // the addresses' bounding box with a radius of 0.7 times the great-circle length of
            // its diagonal: corners (0, 0) and (0, 1) are about 111.1 km apart, giving about 77.8
            // km. A single address gives a zero radius.
            if ((CameraFocusParameter == CameraFocusReference.OnPolyline || focus) && this.Delivery.Addresses.Count > 0)
            {
                List<double> y = new List<double>();
                List<double> x = new List<double>();

                foreach (var item in this.Delivery.Addresses)
                {
                    y.Add(item.Latitude);
                    x.Add(item.Longitude);
                }

                double minY = y.Min(),
                       maxY = y.Max(),
                       minX = x.Min(),
                       maxX = x.Max();

                double midleY = (minY + maxY) / 2,
                       midleX = (minX + maxX) / 2;

                double distance = DistanceCalculation.GeoCodeCalc.CalcDistance(minY, minX, maxY, maxX, DistanceCalculation.GeoCodeCalcMeasurement.Kilometers);

                // The camera of the shared instance moves, which is this map only when it is the
                // held one.
                getCustomMapInstance().MoveToRegion(MapSpan.FromCenterAndRadius(new Position(midleY, midleX), Distance.FromKilometers(distance * 0.7)));
            }
        }

        public event EventHandler<MapTapEventArgs> Tapped;

        public CustomMap(MapSpan region) : base(region)
        {
            PolylineSteps = new List<Position>();
            getCustomMapInstance(this);
        }

        public void OnTap(Position coordinate)
        {
            // Wraps a raw position in MapTapEventArgs and raises Tapped.
            OnTap(new MapTapEventArgs { Position = coordinate });
        }

        protected virtual void OnTap(MapTapEventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            EventHandler<MapTapEventArgs> handler = Tapped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Great-circle distance by the haversine formula, with the earth radius chosen by unit.
        /// </summary>
        private class DistanceCalculation
        {
            public static class GeoCodeCalc
            {
                public const double EarthRadiusInMiles = 3956.0;
                public const double EarthRadiusInKilometers = 6367.0;
                public static double ToRadian(double val) { return val * (Math.PI / 180); }
                public static double DiffRadian(double val1, double val2) { return ToRadian(val2) - ToRadian(val1); }
                /// <summary>
                /// Without a unit the result is in miles.
                /// </summary>
                public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
                {
                    return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
                }

                public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
                {
                    double radius = EarthRadiusInMiles;
                    if (m == GeoCodeCalcMeasurement.Kilometers) {
                        radius = EarthRadiusInKilometers;
                    }

                    // Math.Min clamps the root to 1 so rounding near antipodal points cannot push
                    // Asin outside its domain and return NaN.
                    return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0)))));
                }
            }

            public enum GeoCodeCalcMeasurement : int
            { 
                Miles, 
                Kilometers 
            };

            public DistanceCalculation()
            {

            }

        }

        /// <summary>
        /// Actions accepted by UseMap.
        /// </summary>
        public enum ActionMap
        {
            Open,
            Focus,
            Draw
        }

        public enum CameraFocusReference
        {
            None,
            OnPolyline
        }

       public class CameraFocusData
        {
            public Position Position { get; set; }
            public Distance Distance { get; set; }
        }
    }
}
