/*
 * Code-behind for a page whose list drops each selection right after it happens.
 */
using DaldeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusVeiculosView : ContentPage
    {
        public MeusVeiculosView()
        {
            InitializeComponent();
        }

        private void ListV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing raises ItemSelected again with null; this check stops that second call from
            // looping.
            if (ListV.SelectedItem != null)
                ListV.SelectedItem = null;
        }
    }
}
