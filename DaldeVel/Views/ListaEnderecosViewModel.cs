/*
 * Backs a popup that lists a delivery's addresses and lets the user choose which ones to route
 * through, call the customer, or close the popup. The constructor marks every address as selected,
 * MudarSelecao flips one address's flag, and GoCommand collects the selected addresses, opens a
 * route over them through CustomMap and closes the popups. Both GoCommand and FecharCommand close
 * through Fechar.
 */
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaldeVel.Views
{
    public class ListaEnderecosViewModel : BaseViewModel
    {
        public bool ShowPhone { get => showPhone; set => SetProperty(ref showPhone, value); }

        public DeliveryHome MyDelivery { get => myDelivery; set => SetProperty(ref myDelivery, value); }

        bool showPhone = false;
        DeliveryHome myDelivery;

        public ListaEnderecosViewModel(DeliveryHome myDelivery,bool showPhone = false)
        {
            MyDelivery = myDelivery;
            // Every address starts selected, so opening the route without changes includes all of
            // them; a null delivery or address list throws here.
            foreach (var item in MyDelivery.Addresses)
            {
                item.Selecionado = true;
            }

            ShowPhone = showPhone;

        }

        public ICommand FecharCommand => new Command((e) =>
        {
            Fechar();
        });

        public ICommand LigarCommand => new Command(async (e) =>
        {
            if (!string.IsNullOrEmpty(MyDelivery.Cliente_Telefone))
            {
                PhoneDialer.Open(MyDelivery.Cliente_Telefone);
            }
            else
            {
                await DisplayAlert("Ooops", "O estabelecimento não possue numero de contato", "Ok");
            }

        });

        public void MudarSelecao(DeliveryAddress address)
        {
            var delivery = MyDelivery;
            // The flag is flipped on the address itself, so repeated calls alternate between
            // selected and unselected.
            address.Selecionado = !address.Selecionado;
            MyDelivery = delivery;
        }
        public ICommand GoCommand => new Command(async (e) =>
        {
            List<DeliveryAddress> list = new List<DeliveryAddress>();

            foreach (var item in MyDelivery.Addresses)
            {
                if (item.Selecionado)
                    list.Add(item);
            }

            // With nothing selected, only an alert is shown and the popup stays open so the user
            // can mark points.
            if (list.Count == 0)
                await DisplayAlert("Ooops", "Não há pontos de rota marcados, verifique a lista e tente novamente", "Ok");
            else
            {
                CustomMap.OpenRoute(list);
                Fechar();
            }
        });

        private async void Fechar()
        {
            // Runs only when the stack is not empty, and removes every popup on it, not just this
            // one.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }
    }
}
