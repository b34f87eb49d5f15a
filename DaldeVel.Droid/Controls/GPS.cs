/*
 * Checks through the current activity's LocationManager whether the GPS provider is on. GPSActive
 * opens the system location settings screen only when it is off, and GPSEnable just reports the
 * state.
 */
using Android.Content;
using DaldeVel.Controls;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(DaldeVel.Droid.Controls.GPS))]
namespace DaldeVel.Droid.Controls
{
    public class GPS : IGps
    {
        public void GPSActive()
        {
            // Both methods need CrossCurrentActivity to hold a current activity at the time of the
            // call.
            if (!((Android.Locations.LocationManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.LocationService)).IsProviderEnabled(Android.Locations.LocationManager.GpsProvider))
            {
                CrossCurrentActivity.Current.Activity.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
            }
        }
        public bool GPSEnable()
        {
            return ((Android.Locations.LocationManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.LocationService)).IsProviderEnabled(Android.Locations.LocationManager.GpsProvider);
        }
    }
}
