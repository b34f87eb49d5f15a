// Stands for the small Android services the head calls: Log, Toast, MediaPlayer, LocationManager,
// Settings' actions, Android.Net.Uri, Java.Lang.Integer and AndroidX's LocalBroadcastManager and
// PreferenceManager. What the user would see or hear is shown as one event line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Xamarin.Essentials;

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg) => Write(tag, msg);
        public static int Debug(string tag, string msg) => Write(tag, msg);

        static int Write(string tag, string msg)
        {
            PhoneState.Show($"[log] {tag}: {msg}");
            return msg.Length;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => PhoneState.Show($"[toast] {text}");
    }
}

namespace Android.Media
{
    public class AudioAttributes { }

    /// <summary>Plays one of the app's raw resources (res/raw): the phone shows its name.</summary>
    public class MediaPlayer
    {
        readonly string name;

        MediaPlayer(string name) { this.name = name; }

        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer(RawName(context, resid));

        public void Start() => PhoneState.Show($"[sound] {name}");

        /// <summary>Frees the player; the phone keeps nothing for a sound once it is played.</summary>
        public void Release() { }

        /// <summary>The name aapt gave the id: a field of the app's Resource.Raw class.</summary>
        static string RawName(Context context, int resid)
        {
            var raw = context.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == "Raw" && t.DeclaringType?.Name == "Resource");
            var field = raw?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null) is int id && id == resid);
            return field?.Name ?? throw new ArgumentException($"Resource ID #0x{resid:x} not found");
        }
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        internal static readonly LocationManager Instance = new LocationManager();

        /// <summary>The phone's location switch, as the phone sets it.</summary>
        public bool IsProviderEnabled(string provider) => PhoneState.GpsOn;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Java.Lang
{
    public class Integer
    {
        public static string ToString(int i) => i.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>In-app broadcasts; the head registers no receiver, so a broadcast reaches none.</summary>
    public class LocalBroadcastManager
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();

        public static LocalBroadcastManager GetInstance(Context context) => instance;

        public bool SendBroadcast(Intent intent) => false;
    }
}

namespace AndroidX.Preference
{
    /// <summary>The app's default shared preferences, kept for the process's life.</summary>
    public static class PreferenceManager
    {
        static readonly Prefs prefs = new Prefs();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => prefs;

        class Prefs : ISharedPreferences, ISharedPreferencesEditor
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            readonly Dictionary<string, object> pending = new Dictionary<string, object>();

            public ISharedPreferencesEditor Edit() => this;

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                lock (values) pending[key] = value;
                return this;
            }

            public void Apply()
            {
                lock (values)
                {
                    foreach (var p in pending) values[p.Key] = p.Value;
                    pending.Clear();
                }
            }
        }
    }
}
