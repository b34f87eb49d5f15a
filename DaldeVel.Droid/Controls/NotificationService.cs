/*
 * Runs at process start as the app's Android Application subclass to set up notifications. On API
 * 26 and later it points the push plugin's default channel at the general channel with high
 * importance. It then creates a general channel and a delivery channel, the delivery one with a
 * bundled raw sound and lights. Initialize runs on every API level after that block, so the plugin
 * starts even where channels don't exist.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Plugin.FirebasePushNotification;
using static Android.Net.Uri;

namespace DaldeVel.Droid.Controls
{
    [Application]
    public class NotificationService : Application
    {
        /// <summary>
        /// The runtime uses this handle constructor to create the managed object for the
        /// Application that Android instantiates.
        /// </summary>
        public NotificationService(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {

        }
        static readonly string ChannelId = "GeralChannel";
        static readonly string ChannelName = "Geral";
        static readonly string ChannelDescription = "Canal para as principais mensagns";
        /// <summary>
        /// One color, used as the light color of both channels.
        /// </summary>
        static readonly Color color = Color.Rgb(13, 127, 79);

        public override void OnCreate()
        {
            base.OnCreate();

            // Notification channels exist from API 26 on: the plugin's channel defaults and the
            // channels below are set only there, and older versions need none.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                FirebasePushNotificationManager.DefaultNotificationChannelId = ChannelId;
                FirebasePushNotificationManager.DefaultNotificationChannelName = ChannelName;
                FirebasePushNotificationManager.DefaultNotificationChannelName = ChannelName;
                FirebasePushNotificationManager.DefaultNotificationChannelImportance = NotificationImportance.High;

                NotificationChannel channel = new NotificationChannel(ChannelId, ChannelName,NotificationImportance.Default)
                {
                    Description = ChannelDescription,
                    LightColor = (int)color
                };

                channel.EnableLights(true);

                // Delivery notifications get their own channel at Max importance. Once Android has
                // created a channel, the app can't change its sound or importance, so edits here
                // reach only fresh installs or renamed channel ids.
                NotificationChannel Entregachannel = new NotificationChannel("DeliveryChannel", "Entregas",NotificationImportance.Max);
                Entregachannel.Description = "Notificação de novas entregas";
                Entregachannel.SetSound(Parse("android.resource://com.valretro.daldevel/raw/bmoto"),null);
                Entregachannel.EnableLights(true);
                Entregachannel.LightColor = (int)color;

                // Recreating a channel that already exists only refreshes its name and
                // description, so running this on every start is harmless.
                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(Entregachannel);

                notificationManager.CreateNotificationChannel(channel);
            }

            FirebasePushNotificationManager.Initialize(this,false,true,true);
        }
    }
}
