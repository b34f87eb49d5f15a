using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CadastroEmpresa : ContentView {
		/// <summary>
		/// Fields bind to U on the inherited BindingContext; the host must set it before these
		/// entries show data.
		/// </summary>
		public CadastroEmpresa () {
			InitializeComponent ();
		}
	}
}
