/*
 * Sets up the application. The constructor registers two launcher shortcuts when they are missing,
 * loads the XAML, shows the login page inside a navigation stack and starts push handling. Static
 * fields hold the URL parts, the version strings and the last app-link path, and the rest of the
 * app reads them. The lifecycle hooks keep Helpers.IsOpen in step with foreground state. Clean
 * drops the signed-in user, vehicle and home, then clears the custom map instance. Incoming app
 * links are cut down to a view name, which is opened at once only when a home and a user exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeVel.Controls;
using DaldeVel.Services;
using DaldeVel.Views;
using Plugin.AppShortcuts;
using Plugin.AppShortcuts.Icons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel
{
    public partial class App : Application
    {
        /// <summary>
        /// The DALDEVEL_URL environment variable overrides the base URL; when it is unset, the
        /// literal default is used.
        /// </summary>
        public static readonly string UrlBase = Environment.GetEnvironmentVariable("DALDEVEL_URL") ?? "https://courier-app.example/";

        public static readonly string AppLink = "app://daldevel/";

        public static readonly string Folder = "mobile/v2/";
        public static readonly string Painel = "painel/";


        /// <summary>
        /// On Android, Versao is the version string and VersaoN is the build. On iOS the two are
        /// swapped, and on other platforms both hold the build.
        /// </summary>
        public static readonly string Versao = Device.RuntimePlatform == "Android" ? Xamarin.Essentials.VersionTracking.CurrentVersion : Xamarin.Essentials.VersionTracking.CurrentBuild;
        public static readonly string VersaoN = Device.RuntimePlatform == "iOS" ? Xamarin.Essentials.VersionTracking.CurrentVersion : Xamarin.Essentials.VersionTracking.CurrentBuild;


        /// <summary>
        /// Holds the last app-link path with the prefix removed, such as "GanhosView".
        /// </summary>
        public static string Link = "";

        public static int Delay = 5000;
        public App()
        {
            // This call is not awaited, so the shortcut check can finish after the login page is
            // already shown.
            AddShortcuts();
            InitializeComponent();
            // The NavigationPage provides the stack that BaseViewModel's push and pop helpers
            // reach through MainPage.Navigation.
            MainPage = new NavigationPage(new LoginView());

            PushControl.PushStart();
        }

        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
            Services.Helpers.IsOpen = false;
        }

        protected override void OnResume()
        {
            Services.Helpers.IsOpen = true;
        }

        public static void Clean()
        {
            try
            {
                if (Services.Helpers.CurrentUser != null)
                {
                    Services.Helpers.CurrentUser = null;
                }

                if (Services.Helpers.CurrentVehicle != null)
                {
                    Services.Helpers.CurrentVehicle = null;
                }

                // The early return still passes through finally, so the map instance is cleared
                // even when no home exists.
                if (Services.Helpers.CurrentHome == null)
                    return;
                
                Services.Helpers.CurrentHome.Alerta = false;
                Services.Helpers.CurrentHome.MyDelivery = null;
                Services.Helpers.CurrentHome.SwitchChange(false, true);
                Services.Helpers.CurrentHome = null;
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Cleared last: turning the switch off above still redraws the home's map.
                CustomMap.clearCustomMapInstance();
            }
        }

        /// <summary>
        /// Adiciona Atalho Manual
        /// </summary>
        private async void AddShortcuts()
        {
            if (CrossAppShortcuts.IsSupported)
            {
                List<Shortcut> shortcuts = await CrossAppShortcuts.Current.GetShortcuts();


                // Shortcuts are matched by Label, so each one is added only once; changing a label
                // would add a second shortcut next to the old one. Each Uri is AppLink plus a view
                // name, and OnAppLinkRequestReceived strips the prefix back out.
                if (shortcuts.FirstOrDefault(prop => prop.Label == "Meus Ganhos") == null)
                {
                    // Meus Ganhos
                    Shortcut ganhos = new Shortcut()
                    {
                        Label = "Meus Ganhos",
                        Description = "Conferir meus ganhos",
                        Icon = new CustomIcon("ic_fin.png"),
                        Uri = AppLink + "GanhosView"
                    };

                    await CrossAppShortcuts.Current.AddShortcut(ganhos);
                }

                if (shortcuts.FirstOrDefault(prop => prop.Label == "Minhas Entregas") == null)
                {
                    // Minhas Entregas
                    Shortcut historico = new Shortcut()
                    {
                        Label = "Minhas Entregas",
                        Description = "Conferir minhas entregas",
                        Icon = new CustomIcon("ic_delivery.png"),
                        Uri = AppLink + "HistoricoView"
                    };

                    await CrossAppShortcuts.Current.AddShortcut(historico);
                }
            }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            try
            {
                string url = uri.ToString().Replace(AppLink, "");

                if (!string.IsNullOrEmpty(url))
                {
                    Link = url;

                    // Without a signed-in user and a home, the path is only stored in Link and no
                    // page is opened here.
                    if (Services.Helpers.CurrentHome != null && Services.Helpers.CurrentUser != null)
                        Services.Helpers.OpenPage( Link);
                }
                else
                    base.OnAppLinkRequestReceived(uri);
                
            }
            catch (Exception e)
            {
                // Failures are only written to the console.
                Console.WriteLine($"Error on OnAppLinkRequestReceived {e}");
            }
        }
    }
}
