/*
 * Builds the page from XAML, then binds it to a view model made from the page field Pagina and an
 * optional user account.
 */
using DaldeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroView : ContentPage
    {
        CadastroViewModel vm;
        public CadastroView(Models.User conta = null)
        {
            InitializeComponent ();
            // Runs after InitializeComponent, which sets up the XAML-built members, so Pagina is
            // passed by reference once it has been set.
            vm = new CadastroViewModel(ref Pagina, conta);
            BindingContext = vm;
        }
    }
}
