/*
 * Popup page that wraps the given delivery and phone flag in a ListaEnderecosViewModel and binds
 * its XAML controls to that model.
 */
using DaldeVel.Models;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaEnderecosView : PopupPage
    {
        ListaEnderecosViewModel vm;
        public ListaEnderecosView(DeliveryHome myDelivery, bool showPhone = false)
        {
            // Must run first: it loads the XAML and assigns ListaE, which is subscribed to below.
            InitializeComponent();

            vm = new ListaEnderecosViewModel(myDelivery, showPhone);
            // Bindings declared in the XAML resolve against this view model.
            BindingContext = vm;
            ListaE.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {

            };
        }
    }
}
