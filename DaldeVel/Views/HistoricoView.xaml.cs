/*
 * A Xamarin.Forms page whose list clears its own selection each time an item is picked, so no row
 * stays highlighted.
 */
using DaldeVel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricoView : ContentPage
    {
        public HistoricoView()
        {
            InitializeComponent();   
        }

        private void ListV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again, and this check lets that
            // second call pass through without acting.
            if (ListV.SelectedItem != null)
                ListV.SelectedItem = null;
        }
    }
}
