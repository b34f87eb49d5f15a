/*
 * Keeps the server's copy of this device's Firebase push token current and wraps topic
 * subscription and token lookup. PushStart attaches the refresh handler, so it has to run before
 * token changes can be reported.
 */
using System;
using Plugin.FirebasePushNotification;

namespace DaldeVel.Services
{
    class PushControl
    {
        /// <summary>
        /// Uploads the new token only when a user is logged in and the token differs from the
        /// Id_push already held on that user.
        /// </summary>
        private static async void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            if(Helpers.CurrentUser != null && Helpers.CurrentUser.Id_push != e.Token)
            {
                await WebServices.UpPushID(e.Token);
            }
        }

        public static void PushStart()
        {
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
        }

        public static void TopicRegister(string[] topics)
        {
            CrossFirebasePushNotification.Current.Subscribe(topics);
        }
        public static void TopicRegister(string topic)
        {
            CrossFirebasePushNotification.Current.Subscribe(topic);
        }

        public static async System.Threading.Tasks.Task<string> GetToken()
        {
            return await CrossFirebasePushNotification.Current.GetTokenAsync();
        }

    }
}
