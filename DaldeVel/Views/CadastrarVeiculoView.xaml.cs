/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastrarVeiculoView : ContentPage
    {
        public CadastrarVeiculoView()
        {
            // Builds the XAML-declared controls; use them only after this call.
            InitializeComponent();
        }
    }
}
