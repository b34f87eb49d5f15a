// Stands for Xamarin.Forms.Maps' Position, Distance and MapSpan: the map's geographic values.
namespace Xamarin.Forms.Maps
{
    public readonly struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
    }

    public readonly struct Distance
    {
        public Distance(double meters) { Meters = meters; }

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        // Metres in one degree of latitude (a great circle of the mean Earth radius, 6371 km).
        const double MetersPerDegree = 2 * Math.PI * 6371000 / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 180);
            LongitudeDegrees = Math.Min(longitudeDegrees, 360);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half the shorter side of the span.</summary>
        public Distance Radius => Distance.FromMeters(Math.Min(LatitudeDegrees,
            LongitudeDegrees * Math.Cos(Center.Latitude * Math.PI / 180)) * MetersPerDegree / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double lat = 2 * radius.Meters / MetersPerDegree;
            double lng = lat / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, lat, lng);
        }
    }
}
