// Stand-in plumbing, not an Android API: what Android's system does for the app on this phone
// (process start, launcher, back button, app links, notification shade, the renderers Xamarin's
// platform makes). stubs/Phone drives the app through it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Android.App.Application;
using Xamarin.Forms.Internals;

namespace Android.Stand
{
    public static class Phone
    {
        static readonly ConditionalWeakTable<VisualElement, object> renderers = new ConditionalWeakTable<VisualElement, object>();
        static bool finished;

        public static Activity CurrentActivity { get; private set; }

        /// <summary>The activity called Finish() or MoveTaskToBack.</summary>
        public static event Action Finished;

        /// <summary>Posted and not cancelled, oldest first.</summary>
        public static IReadOnlyList<Notification> Notifications => NotificationManager.Instance.Posted;

        /// <summary>The process start: the [Application] class made with its (IntPtr, JniHandleOwnership)
        /// constructor, then OnCreate.</summary>
        public static Application StartApplication(Type applicationType) => OnMain(() =>
        {
            var app = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Application.Context = app;
            app.OnCreate();
            return app;
        });

        /// <summary>The launcher (or an Intent) starting an activity: made, then OnCreate(null).</summary>
        public static Activity StartActivity(Type activityType, Intent intent = null) => OnMain(() =>
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent ?? new Intent(Intent.ActionMain);
            CurrentActivity = activity;
            finished = false;
            activity.PerformCreate(null);
            return activity;
        });

        /// <summary>An app link (ACTION_VIEW with the uri) handed to the running activity.</summary>
        public static void OpenLink(System.Uri uri) =>
            OnMain(() => CurrentActivity.PerformNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString()))), later: true);

        /// <summary>Android's back button; false when it finished the activity.</summary>
        public static bool BackPressed() => OnMain(() =>
        {
            CurrentActivity.OnBackPressed();
            return !finished;
        });

        /// <summary>Marks root and every element under it as shown by the platform (IsPlatformEnabled),
        /// which lets their queued DisplayAlerts through.</summary>
        public static void EnableTree(Element root) => OnMain(() =>
        {
            Enable(root);
            return 0;
        });

        /// <summary>EnableTree on the calling thread (where the app changed its tree).</summary>
        internal static void Enable(Element root)
        {
            if (root == null) return;
            if (root is VisualElement v) v.IsPlatformEnabled = true;
            foreach (var e in root.Descendants())
                if (e is VisualElement d) d.IsPlatformEnabled = true;
        }

        /// <summary>The renderer the registry names for the element's type (ExportRenderer), made once
        /// and given its element as Xamarin's platform does; null when none is registered.</summary>
        public static object RendererFor(VisualElement element) => OnMain(() =>
        {
            if (renderers.TryGetValue(element, out var made)) return made;
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null || !typeof(Xamarin.Forms.Platform.Android.IVisualElementRenderer).IsAssignableFrom(type)) return null;
            var renderer = (Xamarin.Forms.Platform.Android.IVisualElementRenderer)Activator.CreateInstance(type, (Context)CurrentActivity ?? Application.Context);
            renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        });

        internal static void OnFinished(Activity activity)
        {
            finished = true;
            Finished?.Invoke();
        }

        /// <summary>Context.StartActivity: one of the app's activities, or a system screen.</summary>
        internal static void Deliver(Intent intent) => OnMain(() =>
        {
            if (intent.Component != null)
            {
                // The app's one activity is single-top: a running one gets the Intent as a new one.
                if (CurrentActivity != null && CurrentActivity.GetType() == intent.Component && !finished)
                    CurrentActivity.PerformNewIntent(intent);
                else
                    StartActivity(intent.Component, intent);
            }
            else if (intent.Action != null && intent.Action.StartsWith("android.settings."))
                PhoneState.Show($"[settings] {intent.Action}");
            else
                throw new InvalidOperationException("No Activity found to handle Intent { act=" + intent.Action + " }");
        }, later: intent.Component != null);

        /// <summary>Runs on the app's main thread: at once when already there (or no loop runs yet),
        /// else waiting for it; with later, queued like Android's asynchronous deliveries.</summary>
        internal static void OnMain(Action action, bool later = false)
        {
            if (MainLoop.Thread == null || (MainLoop.IsMainThread && !later)) action();
            else if (later) MainLoop.Post(action);
            else MainLoop.Invoke(action);
        }

        internal static T OnMain<T>(Func<T> func) =>
            MainLoop.Thread == null || MainLoop.IsMainThread ? func() : MainLoop.Invoke(func);
    }
}
