/*
 * Code-behind for the home map page: the constructor loads the XAML, builds a HomeViewModel around
 * the map control, binds it and gives it the grid. It then starts centering the map without
 * awaiting. The map is moved in stages, from a wide default region to the stored user position to
 * the device's current location. A handler opens the vehicle popup.
 */
using System;
using DaldeVel.ViewModels;
using DaldeVel.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using DaldeVel.Models;
using static DaldeVel.Services.Helpers;
using Xamarin.Essentials;
using DaldeVel.Services;
using DaldeVel.Controls;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeViewDetail : ContentPage
    {
        readonly HomeViewModel vm;
		public HomeViewDetail()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates xamlMapa before it is passed by
            // reference.
            vm = new HomeViewModel(ref xamlMapa);

            BindingContext = vm;

            MoverMap();

            vm.Grid = xamlGrid;
        }

        /// <summary>
        /// Each later MoveToRegion overrides the earlier one, so the map ends on the best position
        /// found.
        /// </summary>
        private async void MoverMap()
        {
            try
            {
                xamlMapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(-23.2678683, -47.298267), Xamarin.Forms.Maps.Distance.FromMeters(100000)));

                // Coordinates are used only when both are nonzero.
                if (CurrentUser.Latitude != 0 && CurrentUser.Longitude != 0)
                {
                    xamlMapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(CurrentUser.Latitude, CurrentUser.Longitude),
                    Xamarin.Forms.Maps.Distance.FromMeters(700)));
                }

                var location = await BaseViewModel.GetLocation();
                // Item1 is the success flag; only then is Item2 used.
                if(location.Item1)
                {
                    xamlMapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Item2.Latitude, location.Item2.Longitude),
                    Xamarin.Forms.Maps.Distance.FromMeters(800)));
                }
            }
            catch (Exception e)
            {
                // On error, falls back to the wide default view when no stored position exists.
                if (CurrentUser.Latitude == 0 && CurrentUser.Longitude == 0)
                {
                    xamlMapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(-23.2678683, -47.298267),
                   Xamarin.Forms.Maps.Distance.FromMeters(100000)));
                }

                Console.WriteLine("Erro ao buscar localização (MoverMap): " + e);
            }

         }
        private async void MudarVeiculo(object sender, EventArgs e)
        {
            // Opens the popup animated.
            await PopupNavigation.Instance.PushAsync(new VeiculosPopupView(), true);
        }
    }
}
