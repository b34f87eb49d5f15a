/*
 * Stores under the i9GetLocation key of the default shared preferences whether location updates
 * are requested. Apply writes the change asynchronously.
 */
using Android.Content;
using AndroidX.Preference;


namespace DaldeVel.Droid.Controls
{
    public class Utils
    {
        public static void SetRequestingLocationUpdates(Context context, bool requestingLocationUpdates)
        {
            PreferenceManager.GetDefaultSharedPreferences(context).Edit().PutBoolean("i9GetLocation", requestingLocationUpdates).Apply();
        }
    }
}
