/*
 * Xamarin.Forms page whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AjustesView : ContentPage
    {
        public AjustesView()
        {
            // Loads that XAML layout.
            InitializeComponent();
        }
    }
}
