/*
 * Shows the user's vehicles in a popup and makes the tapped one the active vehicle. The nested
 * view model starts loading the list from the web service as soon as it is built. Picking a
 * vehicle records it in shared state and local config, saves that config, and closes every open
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DaldeVel.Models;
using DaldeVel.Services;
using static DaldeVel.Services.Helpers;
using DaldeVel.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VeiculosPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public class VeiculosPopupViewModel : BaseViewModel
        {
            public ObservableCollection<Veiculo> listVeiculos;
            public ObservableCollection<Veiculo> ListVeiculos { get => listVeiculos; set => SetProperty(ref listVeiculos, value); }

            public async void UpVeiculo(Veiculo car)
            {
                // The id goes into LocalConfig before SaveConfigAsync, so the save includes it;
                // all popups close only after the save finishes.
                CurrentVehicle = car;
                LocalConfig.IDVeiculoAtivo = car.Id;
                // The title becomes "Ativo" when the home is ready, otherwise "Inativo - "
                // followed by the model.
                CurrentHome.Titulo = CurrentHome.Ready ? "Ativo" : "Inativo - " + car.Modelo;
                var local = await LocalServices.Instance;
                await local.SaveConfigAsync();
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            Veiculo veiculoSelecionado;
            public Veiculo VeiculoSelecionado
            {
                get => veiculoSelecionado;
                set
                {
                    SetProperty(ref veiculoSelecionado, value);
                    // Clearing the selection sets null, so this check keeps null from reaching
                    // UpVeiculo.
                    if (value != null)
                        UpVeiculo(value);
                }
            }

            public VeiculosPopupViewModel()
            {
                Carregando = true;
                // The field is set directly, so the list is empty rather than null until loading
                // finishes or if the service returns null.
                listVeiculos = new ObservableCollection<Veiculo>();
                Init();
            }

            async void Init()
            {
                try
                {
                    var veiculos = await WebServices.GetMyVehicles();
                    if (veiculos != null)
                    {
                        ListVeiculos = new ObservableCollection<Veiculo>(veiculos);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Erro no init: " + e);
                    await DisplayAlert("Ooops", "Verifique sua conexão e tente novamente", "Ok");
                }
                finally {
                    // This runs after both success and failure, so the loading flag always ends up
                    // false.
                    Carregando = false;
                }
            }
        }

        public VeiculosPopupView()
        {
            InitializeComponent();

            BindingContext = new VeiculosPopupViewModel();
        }

        private void ListV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ListV.SelectedItem != null)
            {
                // A ListView raises ItemSelected only when the selection changes, so clearing it
                // lets the same row be tapped again.
                ListV.SelectedItem = null;
            }
        }
    }
}
