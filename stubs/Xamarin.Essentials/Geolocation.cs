// Stands for Xamarin.Essentials' Location and Geolocation: fixes come from the phone's position
// (PhoneState.Position) while its GPS is on.
namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool IsFromMockProvider { get; set; }
    }

    public static class Geolocation
    {
        // What Android's location manager remembers: the last fix the GPS gave.
        static Location lastKnown;

        static async Task EnsureGranted()
        {
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
        }

        /// <summary>A fresh fix; throws when GPS is off; null while there is no fix.</summary>
        public static async Task<Location> GetLocationAsync()
        {
            await EnsureGranted();
            if (!PhoneState.GpsOn)
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            if (PhoneState.Position != null)
                lastKnown = PhoneState.Position;
            return PhoneState.Position;
        }

        /// <summary>The last fix the phone had, GPS on or off; null when it never had one.</summary>
        public static async Task<Location> GetLastKnownLocationAsync()
        {
            await EnsureGranted();
            if (PhoneState.GpsOn && PhoneState.Position != null)
                lastKnown = PhoneState.Position;
            return lastKnown;
        }
    }
}
