/*
 * Code-behind for a XAML content view that loads its layout and clears the list's selection as
 * soon as a row is selected, so rows stay unhighlighted.
 */
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Ganhos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GanhosHistoricoView : ContentView
    {
        public GanhosHistoricoView()
        {
            InitializeComponent();
        }

        private void ListM_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this event again with nothing selected; the null check
            // ends that second call.
            if (ListM.SelectedItem != null)
            {
                ListM.SelectedItem = null;
            }
        }
    }
}
