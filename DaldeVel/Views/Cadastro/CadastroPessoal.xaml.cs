/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroPessoal : ContentView
    {
        public CadastroPessoal()
        {
            // Builds the XAML-declared controls, which are unavailable before this call.
            InitializeComponent();
        }
    }
}
