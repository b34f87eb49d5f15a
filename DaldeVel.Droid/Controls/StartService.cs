/*
 * Lets shared code start and stop the ServLocation service by sending it intents with start or
 * stop actions through the application context. Below API 26 it records the location-request flag
 * in preferences, starts the service normally and shows a toast. From API 26 on it calls
 * StartForegroundService, which requires the service to call StartForeground soon after.
 * ServLocation does that when it handles the start action.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using DaldeVel.Controls;
using System;
using System.Security;

[assembly: Xamarin.Forms.Dependency(typeof(DaldeVel.Droid.Controls.StartService))]
namespace DaldeVel.Droid.Controls
{
    /// <summary>
    /// This class is exported as a dependency implementation and is also declared as a service;
    /// binding to it isn't supported, since OnBind returns null.
    /// </summary>
    [Service(Exported = false, Name = "com.valretro.daldevel.StartService")]
    public class StartService : Service, IStartService
    {
        Intent startServiceIntent;
        Intent stopServiceIntent;
        public void Start(string service)
        {
            Context context = global::Android.App.Application.Context;
            startServiceIntent = new Intent(context, typeof(ServLocation));
            startServiceIntent.SetAction("DaldeVel.action.START_SERVICE");
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                Utils.SetRequestingLocationUpdates(context, true);
                context.StartService(startServiceIntent);
                try
                {
                    Toast.MakeText(context, "Iniciando modo entregador", ToastLength.Short).Show();
                }
                catch (SecurityException e)
                {
                    Utils.SetRequestingLocationUpdates(context, false);
                    Console.WriteLine(e);
                }
            }
            else
            {
                context.StartForegroundService(startServiceIntent);
            }
        }

        public void Stop(string service)
        {
            try
            {
                Context context = global::Android.App.Application.Context;
                stopServiceIntent = new Intent(context, typeof(ServLocation));
                stopServiceIntent.SetAction("DaldeVel.action.STOP_SERVICE");
                // Stopping goes through a start request with the stop action, and the service ends
                // itself when it handles that action. Any exception is swallowed, so Stop never
                // throws to its caller.
                context.StartService(stopServiceIntent);
            }
            catch (Exception)
            {

            }
        }
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
