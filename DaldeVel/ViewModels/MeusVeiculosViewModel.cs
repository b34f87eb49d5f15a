/*
 * Lists the user's vehicles and opens the vehicle form, either empty for a new vehicle or with a
 * chosen one. The list starts empty and busy, then Init fills it from WebServices.GetMyVehicles.
 * Selecting an item is what triggers navigation.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using DaldeVel.Services;
using DaldeVel.Models;
using DaldeVel.Views;

namespace DaldeVel.ViewModels
{
    public class MeusVeiculosViewModel : BaseViewModel
    {
        #region Props
        public ObservableCollection<Veiculo> listVeiculos;
        public ObservableCollection<Veiculo> ListVeiculos
        {
            get => listVeiculos;
            set
            {
                SetProperty(ref listVeiculos, value);
            }
        }

        Veiculo veiculoSelecionado;
        public Veiculo VeiculoSelecionado
        {
            get => veiculoSelecionado;
            set
            {
                // The selection is stored first; only a non-null value opens the form, so clearing
                // the selection does not navigate.
                SetProperty(ref veiculoSelecionado, value);
                if (value != null)
                    AbrirVeiculo(value);
            }
        }
        /// <summary>
        /// The chosen vehicle is passed to CadastrarVeiculoViewModel, unlike CadastrarCommand,
        /// which opens it with nothing.
        /// </summary>
        private async void AbrirVeiculo(Veiculo veiculo)
        {
            await this.PushAsync<CadastrarVeiculoViewModel>( veiculo );
        } 
        #endregion


        public ICommand CadastrarCommand => new Command<object>(async (e) =>
        {
            await this.PushAsync<CadastrarVeiculoViewModel>();
        });

        public MeusVeiculosViewModel()
        {
            Carregando = true;

            // Set through the field, so no change is raised. Init later assigns a new collection
            // through the property, which does notify the binding.
            listVeiculos = new ObservableCollection<Veiculo>();

            Init();
        }

        /// <summary>
        /// A null result keeps the empty list; an error is written out and alerted.
        /// </summary>
        async void Init()
        {
            try
            {
                var veiculos = await WebServices.GetMyVehicles();
                if (veiculos != null)
                    ListVeiculos = new ObservableCollection<Veiculo>(veiculos);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Erro no init: {e}");
                await DisplayAlert("Ooops", "Verifique sua conexão e tente novamente", "Ok");
            }
            finally
            {
                Carregando = false;
            }
        }
    }
}
