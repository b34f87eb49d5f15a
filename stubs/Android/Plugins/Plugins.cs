// Stands for Plugin.CurrentActivity and the Android part of Plugin.FirebasePushNotification: the
// activity the app runs in, and the push service's start (channel defaults, a token).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Stand;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>The activity given to Init (each activity's OnCreate calls it).</summary>
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        public static string DefaultNotificationChannelId { get; set; } = "FirebasePushNotificationChannel";
        public static string DefaultNotificationChannelName { get; set; } = "General";
        public static NotificationImportance DefaultNotificationChannelImportance { get; set; } = NotificationImportance.Default;

        /// <summary>Creates the default channel if asked, then registers with the push service, whose
        /// token arrives later through OnTokenRefresh (a new one when resetToken or none yet).</summary>
        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (createDefaultNotificationChannel)
                ((NotificationManager)context.GetSystemService(Context.NotificationService)).CreateNotificationChannel(
                    new NotificationChannel(DefaultNotificationChannelId, DefaultNotificationChannelName, DefaultNotificationChannelImportance));
            if (!autoRegistration) return;
            var current = CrossFirebasePushNotification.Current;
            string token = !resetToken && current.Token != null ? current.Token : Guid.NewGuid().ToString("N") + ":APA91b" + Guid.NewGuid().ToString("N");
            Phone.OnMain(() => current.SetToken(token), later: true);
        }
    }
}
