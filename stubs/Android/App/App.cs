// Stands for Android.App's Application, Activity and Service and the manifest attributes on them:
// the app's process object, its screens and its background services as the phone runs them.
using System;
using Android.Content;
using Android.OS;
using Android.Stand;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>The app's Application object, made by the phone at the process start.</summary>
        public static Context Context { get; internal set; }

        public Application() { }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnBackPressed() => Finish();

        public void Finish() => Phone.OnFinished(this);

        /// <summary>
        /// In this stub the activity ends just as Finish ends it, and true is always returned; on
        /// Android the activity stays alive in a background task.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.OnFinished(this);
            return true;
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal void PerformNewIntent(Intent intent)
        {
            Intent = intent;
            OnNewIntent(intent);
        }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) =>
            StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        /// <summary>Ends the service: the phone calls OnDestroy afterwards, once.</summary>
        public void StopSelf() => Services.Stop(this);

        /// <summary>Makes the service a foreground one under an ongoing notification.</summary>
        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            NotificationManager.Instance.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId != 0)
                NotificationManager.Instance.Cancel(foregroundId);
            foregroundId = 0;
        }

        int foregroundId;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }
}
