/*
 * Exposes the AbrirTela setting for binding. Changing it writes the value into Helpers.LocalConfig
 * and saves the config through LocalServices once that instance has loaded.
 */
using Xamarin.Forms;
using DaldeVel.Services;
using System;
using DaldeVel.Controls;
using DaldeVel.Models;
using Xamarin.Essentials;

namespace DaldeVel.ViewModels
{
    public class AjustesViewModel : BaseViewModel
    {
        private LocalServices local;

        public AjustesViewModel()
        {
            // This goes through the setter, but the value already matches LocalConfig, so nothing
            // is saved.
            AbrirTela = Services.Helpers.LocalConfig.AbrirTela;
            CarregarLocal();
        }

        private async void CarregarLocal()
        {
            local = await LocalServices.Instance;
        }

        bool abrirTela;
        public bool AbrirTela
        {
            get => abrirTela;
            set
            {
                if(Services.Helpers.LocalConfig.AbrirTela != value)
                {
                    Services.Helpers.LocalConfig.AbrirTela = value;
                    // Until CarregarLocal finishes, local is null and the save is skipped,
                    // although LocalConfig still changes in memory.
                    local?.SaveConfigAsync();
                }

                SetProperty(ref abrirTela, value);
            }
        }

    }
}
