// Stands for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init, which
// gives Forms its platform services (main thread = the app's main loop), the renderer registry and
// the dialogs; FormsAppCompatActivity, which runs the Forms app in the activity; and the renderer
// pieces the head's map renderer uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Stand;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>Names the platform renderer for a Forms element type (in the platform's assembly
    /// on Android too).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static bool listening;

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            // The app's assemblies are loaded now, so the registry finds their ExportRenderer and
            // Dependency attributes.
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
                Assembly.Load(name);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            if (!listening) Alerts.Listen();
            listening = true;
            IsInitialized = true;
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !MainLoop.IsMainThread;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                long ms = (long)interval.TotalMilliseconds;
                void Tick()
                {
                    if (callback()) MainLoop.Post(Tick, ms);
                }
                MainLoop.Post(Tick, ms);
            }

            public Ticker CreateTicker() => new LoopTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>Android's sizes in scaled pixels.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

            public void OpenUriAction(Uri uri) => Xamarin.Essentials.PhoneState.Show($"[browser] {uri}");

            public void QuitApplication() => Phone.CurrentActivity?.Finish();

            /// <summary>Nothing is drawn on this phone, so views take no room of their own.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        /// <summary>Animation frames every 16 ms on the main loop while an animation runs.</summary>
        class LoopTicker : Ticker
        {
            bool running;

            protected override void EnableTimer()
            {
                running = true;
                void Frame()
                {
                    if (!running) return;
                    SendSignals(16);
                    MainLoop.Post(Frame, 16);
                }
                MainLoop.Post(Frame, 16);
            }

            protected override void DisableTimer() => running = false;
        }

        /// <summary>A 411 x 891 dp phone screen at 2.625 pixels per dp.</summary>
        class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);
            public override Size ScaledScreenSize => new Size(411.43, 891.43);
            public override double ScalingFactor => 2.625;
        }

        /// <summary>The styles Device.Styles names (TitleStyle, SubtitleStyle, ...), in Android's sizes.</summary>
        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var dictionary = new ResourceDictionary();
                void Add(string key, double size) => dictionary[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
                Add(Device.Styles.TitleStyleKey, 24);
                Add(Device.Styles.SubtitleStyleKey, 16);
                Add(Device.Styles.BodyStyleKey, 16);
                Add(Device.Styles.CaptionStyleKey, 12);
                Add(Device.Styles.ListItemTextStyleKey, 16);
                Add(Device.Styles.ListItemDetailTextStyleKey, 14);
                return dictionary;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using Rg.Plugins.Popup.Services;

    /// <summary>The activity that shows a Forms application.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
            // What Android's platform shows gets IsPlatformEnabled: the main page, later main
            // pages and every page or view that joins them.
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Phone.Enable(application.MainPage);
            };
            // Raised for each element of an added subtree.
            application.DescendantAdded += (s, e) =>
            {
                if (e.Element is VisualElement v) v.IsPlatformEnabled = true;
            };
            Phone.Enable(application.MainPage);
            application.SendStart();
            CheckForAppLink(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        /// <summary>An open popup first (its OnBackButtonPressed, else it closes), then the
        /// application's page; when nothing takes it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups[popups.Count - 1].SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return;
            }
            if (application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }

        void CheckForAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                application?.SendOnAppLinkRequestReceived(new Uri(intent.Data.ToString()));
        }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            global::Android.Graphics.Color.Argb(Part(self.A), Part(self.R), Part(self.G), Part(self.B));

        static int Part(double v) => (int)Math.Round(Math.Min(1, Math.Max(0, v)) * 255);
    }
}
