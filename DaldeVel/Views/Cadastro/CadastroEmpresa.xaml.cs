using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CadastroEmpresa : ContentView {
		/// <summary>
		/// Fields bind to U on the inherited BindingContext; the host must set it before these
		/// entries show data.
		/// InitializeComponent builds the XAML tree, including the CNPJ mask behavior; without it
		/// the view stays empty.
		/// </summary>
		public CadastroEmpresa () {
			InitializeComponent ();
		}
	}
}
