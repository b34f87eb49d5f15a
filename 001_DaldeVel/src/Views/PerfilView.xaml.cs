using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerfilView : ContentPage
    {
        /// <summary>
        /// Builds the page from its compiled XAML; no binding context is set here.
        /// </summary>
        public PerfilView()
        {
            InitializeComponent();
        }
    }
}
