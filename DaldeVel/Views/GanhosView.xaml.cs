/*
 * Builds a tabbed page from its XAML, moves the Android tab bar to the bottom, and colors its text
 * and selected tab green.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace DaldeVel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GanhosView : Xamarin.Forms.TabbedPage
	{
		public GanhosView()
		{
			InitializeComponent();
			// This setting applies only when running on Android.
			On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
			BarTextColor = Color.FromHex("#0D7F4F");
			SelectedTabColor = Color.FromHex("#0D7F4F");
		}
	}
}
