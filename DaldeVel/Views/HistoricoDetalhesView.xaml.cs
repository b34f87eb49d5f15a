/*
 * Code-behind for a XAML page whose list's selection is cleared as soon as a row is picked.
 */
using DaldeVel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricoDetalhesView : ContentPage
    {

        public HistoricoDetalhesView()
        {
            InitializeComponent();
        }

        private void ListV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this handler again with a null item, and this check
            // makes that second call do nothing.
            if (ListV.SelectedItem != null)
            {
                ListV.SelectedItem = null;
            }
        }
    }
}
