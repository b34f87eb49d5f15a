/*
 * Exposes the logged-in user to the account view. The user is read once from Helpers.CurrentUser
 * at construction and not tracked afterwards.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.Views;

namespace DaldeVel.ViewModels
{
    public class MinhaContaViewModel : BaseViewModel
    {
        User user;
        public User User
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        public MinhaContaViewModel()
        {
            User = Helpers.CurrentUser;
        }

    }
}
