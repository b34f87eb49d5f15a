// Stands for Android.Content.Context and Intent: what the head's classes ask of their context
// (system services, starting services and activities) and the messages they send.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Stand;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        public Context ApplicationContext => Application.Context;

        /// <summary>The notification and location managers, as the phone keeps them.</summary>
        public object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Instance,
            LocationService => Android.Locations.LocationManager.Instance,
            _ => null
        };

        public void StartService(Intent service) => Services.Start(service);

        public void StartForegroundService(Intent service) => Services.Start(service);

        /// <summary>An activity of the app (its class named) or a system screen (a Settings action).</summary>
        public void StartActivity(Intent intent) => Phone.Deliver(intent);
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x4000000 }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>An explicit intent for one of the app's classes (activity or service).</summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }

        /// <summary>The class the intent names; null for an implicit intent.</summary>
        public Type Component { get; }

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}
