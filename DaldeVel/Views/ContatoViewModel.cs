/*
 * Turns a string command parameter into a contact action (a WhatsApp chat link, a phone call or an
 * email draft) and closes the popups the contact view is shown in. Failures of the contact actions
 * raise an alert, while failures when closing are dropped.
 */
using DaldeVel.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaldeVel.Views
{
    public class ContatoViewModel : ViewModels.BaseViewModel
    {
        /// <summary>
        /// A new Command is built on each read of this property; since the parameter is cast with
        /// as, a null, non-string or unknown value matches no case and does nothing.
        /// </summary>
        public ICommand OpenCommand => new Command<object>(async (e) =>
        {
            try
            {
                switch (e as string)
                {
                    case "whats":
                        {
                            // The prefilled message carries the current user's visible name and
                            // ID; only when the launcher reports false is the user offered the
                            // same number through the dialer.
                            if (await Launcher.TryOpenAsync($"https://api.whatsapp.com/send?phone=+5511900000000&text=Ol%C3%A1%20sou%20{Helpers.CurrentUser.Nome_visivel}%20ID%3A{Helpers.CurrentUser.ID}.%20Preciso%20de%20ajuda") == false)
                            {
                                if (await ViewModels.BaseViewModel.DisplayAlert("Que pena...", $"Não foi possível abrir seu navegador, adicione o contato:\n(11) 90000-0000\nEm sua agenda, deseja realizar isso agora?", "Sim", "Não"))
                                {
                                    PhoneDialer.Open("(11) 90000-0000");
                                }
                            }
                            break;
                        }
                    case "tel":
                        PhoneDialer.Open("(11) 2000-0000");
                        break;
                    case "email":
                        await Email.ComposeAsync("Gostaria de afiliar-me", "Olá gostaria de mais informações", new string[] { "contato@empresa.example" });
                        break;
                }
            }
            catch (Exception)
            {
                // Exceptions from the launcher, dialer, email composer or the alert above all end
                // here.
                await ViewModels.BaseViewModel.DisplayAlert("Falha", "Ocorreu um erro ao conectar ao seu aplicativo de navegação, tente novamente", "Ok");
            }
        });
        public ICommand FecharCommand => new Command<object>(async (e) =>
        {
            try
            {
                // Every popup on the stack is removed, and any exception is discarded without
                // notice.
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch (Exception)
            {
            }
        });
    }
}
