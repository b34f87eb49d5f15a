// Stands for Plugin.FirebasePushNotification's shared part: the push service's token and the
// topics the app subscribed to. The token comes from the Android part's Initialize (SetToken).
using Xamarin.Essentials;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationStandIn Current { get; } = new FirebasePushNotificationStandIn();
    }

    public class FirebasePushNotificationStandIn
    {
        readonly SortedSet<string> topics = new SortedSet<string>();

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public string Token { get; private set; }

        /// <summary>The topics subscribed so far, for the phone to show.</summary>
        public IReadOnlyCollection<string> Topics
        {
            get { lock (topics) return topics.ToList(); }
        }

        public Task<string> GetTokenAsync() => Task.FromResult(Token);

        /// <summary>Keeps a new token from the push service and tells the listeners.</summary>
        public void SetToken(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        public void Subscribe(string topic)
        {
            bool added;
            lock (topics)
                added = topics.Add(topic);
            if (added)
                PhoneState.Show($"[push] subscribed {topic}");
        }

        public void Subscribe(string[] topics)
        {
            foreach (var topic in topics)
                Subscribe(topic);
        }
    }
}
