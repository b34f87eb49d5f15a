/*
 * Foreground service that, while delivery mode is on, sends the device location to the web service
 * about every 15 seconds and sends a local broadcast after each attempt. OnCreate builds the
 * repeating tick on the main looper and creates its notification channel. A start intent posts the
 * ongoing notification and schedules the first tick. A stop intent, from StartService or from the
 * notification's action, ends the service. Each tick reschedules itself only while isStarted is
 * true, and OnDestroy removes pending ticks and cancels the notification.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using DaldeVel.Controls;
using DaldeVel.Services;
using DaldeVel.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Notification = Android.App.Notification;

namespace DaldeVel.Droid
{
    [Service(Exported = false, Name = "com.valretro.daldevel.ServLocation")]
    public class ServLocation : Service
    {
        /// <summary>
        /// isStarted keeps repeated start intents from scheduling a second loop, and ends
        /// rescheduling once it is false.
        /// </summary>
        bool isStarted;
        bool isSending;
        Handler handler;
        Action runnable;
        NotificationManager NotificationManager;
        async Task<string> SendLocation()
        {
            var status = "Modo entregador: Ativo.";
            // While an earlier send is still running, a tick returns the loading status without
            // sending when the Seconds part of the time since LastCall exceeds 14. Otherwise it
            // goes on and starts another send.
            if (isSending)
            {
                if (DateTime.Now.Subtract(LastCall).Seconds > 14)
                {
                    return "Modo entregador: Ativo. (Loading)";
                }
            }
            try
            {
                isSending = true;
                // When the tuple's first item is false, nothing is uploaded, but the status stays
                // active and LastCall is still updated.
                var location = await BaseViewModel.GetLocation();
                if (location.Item1)
                {
                    await WebServices.UpPosition(location.Item2.Latitude, location.Item2.Longitude);
                }
                LastCall=DateTime.Now;
                
            }
            catch (Exception ex)
            {
                // The exception text goes into the status, which the tick logs. The exception
                // isn't rethrown, and LastCall keeps its old value.
                status = "Modo entregador: Erro ao buscar localização (ServLocation): " + ex;
            }
            finally
            {
                // Clearing the flag in finally means a failed send can't leave later ticks
                // reporting loading.
                isSending = false;
            }
            return status;
        }
        DateTime LastCall = DateTime.Now;

        public override void OnCreate()
        {
            base.OnCreate();
            Log.Info(Constants.TAG, "OnCreate: the service is initializing.");
            // Ticks run on the main thread. The next tick is posted only after the send completes,
            // so the real interval is 15 seconds plus the send time.
            handler = new Handler(Looper.MainLooper);
            runnable = async () => {
                var status = await SendLocation();
                Log.Debug(Constants.TAG, status);

                Intent intent = new Intent("DaldeVel.Notification.Action");
                // The local broadcast reaches only receivers registered inside this app's process.
                AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
                if (isStarted)
                    handler.PostDelayed(runnable, 15000);
            };

            NotificationManager = (NotificationManager)GetSystemService(NotificationService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string name = "Modo Entregador";
                // The notification built in RegisterForegroundService uses this channel id, so on
                // API 26 and later the channel must exist before the start intent arrives.
                var notificationChannel = new NotificationChannel("daldevel_channel", name, NotificationImportance.Max);
                NotificationManager.CreateNotificationChannel(notificationChannel);
            }
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action.Equals("DaldeVel.action.START_SERVICE"))
            {
                if (isStarted)
                {
                    Log.Info(Constants.TAG, "OnStartCommand: The service is already running.");
                }
                else
                {
                    Log.Info(Constants.TAG, "OnStartCommand: The service is starting.");
                    RegisterForegroundService();
                    // The first location send happens 15 seconds after start, not immediately.
                    handler.PostDelayed(runnable, 15000);
                    isStarted = true;
                }
            }
            else if (intent.Action.Equals("DaldeVel.action.STOP_SERVICE"))
            {
                Log.Info(Constants.TAG, "OnStartCommand: The service is stopping.");
                // StopForeground(true) also removes the notification, and StopSelf leads to
                // OnDestroy.
                StopForeground(true);
                StopSelf();
                isStarted = false;
            }
            // NotSticky means the system doesn't recreate the service after killing it, so
            // delivery mode stays off until it is started again.
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            Log.Info(Constants.TAG, "OnDestroy: The started service is shutting down.");
            // A tick already in progress sees isStarted as false once this method finishes, so it
            // doesn't post another tick.
            handler.RemoveCallbacks(runnable);
            NotificationManager NotificationManager = (NotificationManager)GetSystemService(NotificationService);
            // 1921 is the id passed to StartForeground, so this clears the delivery-mode
            // notification.
            NotificationManager.Cancel(1921);
            StopForeground(true);
            StopSelf();
            isStarted = false;
            base.OnDestroy();
            if (Helpers.CurrentHome != null)
            {
                // Tells the home page that delivery mode ended, including when the system destroys
                // the service. A switch that CheckStart turned off and disabled stays disabled.
                Helpers.CurrentHome.ReturnDelivery(false, Helpers.CurrentHome.SwitchEnable || Helpers.CurrentHome.Ready);
            }
        }

        void RegisterForegroundService()
        {
            var contentIntent = BuildIntentToShowMainActivity();
            // The notification is ongoing, so the user can't swipe it away. Tapping it opens the
            // main activity, and its action button sends the stop intent back to this service.
            var notification = new NotificationCompat.Builder(ApplicationContext, "daldevel_channel")
                    .SetContentTitle("Modo Entregador")
                    .SetContentText("Sistema está ativo, enquanto o modo entregador estiver ativo iremos consultar sua localização para garantir sua segurança, encontrar as melhores entregas próximas de você e durante suas corridas confirmar sua localização para garantir o seguro.")
                    .SetSmallIcon(Resource.Drawable.splash_icon)
                    .SetColorized(true)
                    .SetColor((int)Android.Graphics.Color.Rgb(23, 87, 85))
                    .SetContentIntent(contentIntent)
                    .SetOngoing(true)
                    .AddAction(BuildStopServiceAction())
                    .SetPriority(NotificationCompat.PriorityHigh)
                    .SetSound(Android.Net.Uri.Parse("android.resource://com.valretro.daldevel/raw/bmoto"))
                    .Build();

            // Enlist this instance of the service as a foreground service
            StartForeground(1921, notification);
        }

        PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetAction("DaldeVel.action.MAIN_ACTIVITY");
            notificationIntent.SetFlags(ActivityFlags.SingleTop);
            // SingleTop reuses the activity if it is already on top, and the extra tells it that
            // the service was started.
            notificationIntent.PutExtra("has_service_been_started", true);

            // Android 12 and later require each PendingIntent to state its mutability, and these
            // intents are never modified.
            var pendingIntent = PendingIntent.GetActivity(this, 1921, notificationIntent, PendingIntentFlags.Immutable);
            return pendingIntent;
        }

        AndroidX.Core.App.NotificationCompat.Action BuildStopServiceAction()
        {
            var stopServiceIntent = new Intent(this, GetType());
            stopServiceIntent.SetAction("DaldeVel.action.STOP_SERVICE");
            var stopServicePendingIntent = PendingIntent.GetService(this, 1921, stopServiceIntent, PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Action.Builder(17301539, "Desativar", stopServicePendingIntent);
            return builder.Build();
        }
    }
}
