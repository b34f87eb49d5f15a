/*
 * Code-behind for a XAML view whose list drops each selection as soon as it is made, so no row
 * stays highlighted.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Ganhos
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GanhosView : ContentView
	{
		public GanhosView ()
		{
			InitializeComponent ();
		}

		private void ListV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection raises this handler again, and the null check makes that
			// second call do nothing.
			if (this.ListV.SelectedItem != null)
				this.ListV.SelectedItem = null;
		}
	}
}
