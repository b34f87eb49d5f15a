/*
 * Xamarin.Forms content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CadastroBanco : ContentView
	{
		public CadastroBanco ()
		{
			// Builds the controls declared in the XAML markup.
			InitializeComponent ();
		}
	}
}
