/*
 * Popup page that binds to itself so its XAML can reach two commands: one opens the terms, the
 * other hands completion back to the registration view model and then closes every open popup.
 */
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.ViewModels;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermoView : Rg.Plugins.Popup.Pages.PopupPage
    {
        private CadastroViewModel Model { get; set; }

        public TermoView()
        {
            InitializeComponent();
            BindingContext = this;
        }

        public TermoView(CadastroViewModel model)
        {
            InitializeComponent();
            // Keeps the registration view model so that SairCommand can call Finalizar on it.
            Model = model;
            BindingContext = this;
        }

        public ICommand AbrirTermoCommand => new Command((e) =>
        {
            Helpers.AbrirTermo();
        });

        public ICommand SairCommand => new Command(async (e) =>
        {
            Model.Finalizar();
            // Pops the popups only when the popup stack holds at least one page.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }
        });
    }
}
