/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroDocumento : ContentView
    {

        public CadastroDocumento()
        {
            // Builds the XAML-defined elements; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
