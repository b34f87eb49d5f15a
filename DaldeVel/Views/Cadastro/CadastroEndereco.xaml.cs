/*
 * Fills in address fields from a postal code when its entry loses focus, calling the web lookup
 * and copying street, district, city and state into both the controls and the bound view model's
 * user object. Invalid length or a null lookup result shows an alert instead, and the view model's
 * loading flag is raised only for the attempt.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views.Cadastro
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroEndereco : ContentView
    {

        

        public CadastroEndereco()
        {
            InitializeComponent();
        }

        async void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            var vm = BindingContext as ViewModels.CadastroViewModel;
            vm.Carregando = true;
            try
            {
                var cep = (sender as Entry).Text;
                // Ten characters matches the masked form, e.g. "12.345-678", which becomes
                // "12345678" after the dot and hyphen are stripped below.
                if (cep != null && cep.Length == 10)
                {
                    var user = vm.U;
                    var endereco = await Services.WebServices.GetCEP(cep.Replace(".", "").Replace("-", ""));
                    if (endereco != null)
                    {
                        user.Endereco = Rua.Text = endereco.Logradouro;
                        user.Bairro = Bairro.Text = endereco.Bairro;
                        user.Cidade = Cidade.Text = endereco.Localidade;
                        user.Estado = endereco.Uf;

                        // Picker items are matched by their string form, so an unmatched state
                        // leaves the selection unchanged.
                        foreach (var uf in Estado.Items)
                        {
                            if (uf.ToString() == endereco.Uf)
                            {
                                this.Estado.SelectedItem = uf;
                            }
                        }
                        vm.U = user;
                        Numero.Focus();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Ooops", "Não foi possível encontrar esse CEP", "Ok");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Ooops", "Você precisa fornecer um CEP Válido para executar a busca", "Ok");
                }
            }
            finally
            {
                // Runs even when the lookup or alert throws.
                vm.Carregando = false;
            }
        }
    }
}
