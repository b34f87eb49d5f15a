using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CadastroEmpresa : ContentView {
		/// <summary>
		/// InitializeComponent builds the XAML tree, including the CNPJ mask behavior; without it
		/// the view stays empty.
		/// </summary>
		public CadastroEmpresa () {
			InitializeComponent ();
		}
	}
}
