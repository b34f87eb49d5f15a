// Stands for Android.App's notifications (Notification, NotificationChannel, NotificationManager,
// PendingIntent) and AndroidX's NotificationCompat builder: the phone keeps the channels and the
// posted notifications and shows each one posted.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Xamarin.Essentials;

namespace Android.App
{
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class Notification
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool Ongoing { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public IReadOnlyList<Action> Actions { get; internal set; } = new Action[0];

        public class Action
        {
            public Action(int icon, string title, PendingIntent intent) { Title = title; ActionIntent = intent; }

            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public bool Lights { get; private set; }
        public Android.Net.Uri Sound { get; private set; }

        public void EnableLights(bool lights) => Lights = lights;

        /// <summary>
        /// This stub drops the audio attributes, while Android keeps them with the channel's sound.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }

    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<KeyValuePair<int, Notification>> posted = new List<KeyValuePair<int, Notification>>();

        /// <summary>Posted and not cancelled, oldest first.</summary>
        internal IReadOnlyList<Notification> Posted
        {
            get { lock (posted) return posted.Select(p => p.Value).ToList(); }
        }

        /// <summary>Like Android, creating an existing channel again keeps the first one.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // In this stub an existing id keeps the first channel untouched, while Android
                // updates the existing channel's name and description.
                if (channels.ContainsKey(channel.Id)) return;
                channels[channel.Id] = channel;
            }
            PhoneState.Show($"[notification] channel {channel.Name} ({channel.Importance})");
        }

        /// <summary>
        /// Posts even when no channel matches the notification's ChannelId, whereas Android 8.0 and
        /// later does not show such a notification.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                int i = posted.FindIndex(p => p.Key == id);
                if (i >= 0) posted[i] = new KeyValuePair<int, Notification>(id, notification);
                else posted.Add(new KeyValuePair<int, Notification>(id, notification));
            }
            PhoneState.Show($"[notification] {notification.Title}: {notification.Text}");
        }

        public void Cancel(int id)
        {
            lock (posted) posted.RemoveAll(p => p.Key == id);
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    /// <summary>An Intent handed to the phone to deliver later (a notification tap).</summary>
    public class PendingIntent
    {
        readonly Intent intent;
        readonly bool forService;

        PendingIntent(Intent intent, bool forService)
        {
            this.intent = intent;
            this.forService = forService;
        }

        /// <summary>
        /// The request code and flags are ignored, so each call makes a new PendingIntent; Android
        /// matches an existing one and, with UpdateCurrent, updates its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, false);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, true);

        public void Send()
        {
            if (forService) Application.Context.StartService(intent);
            else Application.Context.StartActivity(intent);
        }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public class NotificationCompat
    {
        public const int PriorityHigh = 1;

        public class Builder
        {
            readonly Notification notification = new Notification();
            readonly List<Notification.Action> actions = new List<Notification.Action>();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// The icon, colour, priority and sound setters store nothing in this stub, whereas
            /// Android refuses to post a notification built without a small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetColorized(bool colorize) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }
            public Builder AddAction(Action action) { actions.Add(action.action); return this; }
            public Builder SetPriority(int priority) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;

            public Notification Build()
            {
                notification.Actions = actions.ToArray();
                return notification;
            }
        }

        public class Action
        {
            internal readonly Notification.Action action;

            Action(Notification.Action action) { this.action = action; }

            public class Builder
            {
                readonly Notification.Action action;

                public Builder(int icon, string title, PendingIntent intent) { action = new Notification.Action(icon, title, intent); }

                public Action Build() => new Action(action);
            }
        }
    }
}
