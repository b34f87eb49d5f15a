/*
 * Login page that binds to a new LoginViewModel and chains keyboard completion: finishing the
 * email entry focuses the password entry, and finishing the password runs the login command.
 */
using DaldeVel.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();

            BindingContext = new LoginViewModel();

            // EmailE and PassE exist only after InitializeComponent, so these subscriptions must
            // follow it.
            EmailE.Completed += Email_Completed;
            PassE.Completed += Pass_Completed;
        }

        void Email_Completed(object sender, System.EventArgs e)
        {
            PassE.Focus();
        }

        /// <summary>
        /// Relies on BindingContext still being the LoginViewModel set in the constructor.
        /// </summary>
        void Pass_Completed(object sender, System.EventArgs e)
        {
            (BindingContext as LoginViewModel).LogarCommand.Execute(null);
        }

        void XEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus moves to the password entry only when the text is cleared completely.
            if (e.NewTextValue == "")
                PassE.Focus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
