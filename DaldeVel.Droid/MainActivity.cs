/*
 * Starts the Android app: after the base activity setup, this activity is handed to
 * Xamarin.Essentials, the current-activity plugin, Xamarin.Forms and Forms maps in turn, and then
 * the shared App is loaded. The intent filter lets browsable links with scheme app and host
 * daldevel open this activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;

namespace DaldeVel.Droid
{
    [Activity(Label = "DaldeVel", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" }, DataScheme = "app", DataHost = "daldevel")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            global::Xamarin.FormsMaps.Init(this, savedInstanceState);
            // Runs after every Init above, because the App's pages rely on Forms and Essentials
            // being ready.
            LoadApplication(new App());
        }
    }
}
