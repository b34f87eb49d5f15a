/*
 * Shows a popup page from compiled XAML, binding its controls to a fresh ContatoViewModel for each
 * instance.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContatoView : PopupPage
    {
        public ContatoView()
        {
            InitializeComponent();
            BindingContext = new ContatoViewModel();
        }
    }
}
