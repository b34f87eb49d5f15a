/*
 * Drives a five-step sign-up. etapa indexes titulos and decides which step view Mostrar places in
 * the shared ContentView. Advancing validates the step, sends it to WebServices.CreateAccountParts
 * as part etapa + 1, and copies the returned ID into U so that later parts extend the same
 * account; step index 2 also uploads both photos. After the last step the terms popup opens and
 * calls Finalizar, which sends one more part with Termo set and enters the home screen. emailSalvo
 * and cpfSalvo let a re-advance skip the duplicate check for values already accepted.
 */
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.Views;
using DaldeVel.Views.Cadastro;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaldeVel.ViewModels
{
    /// <summary>
    /// Cadastro em etapas (pessoal, endereço, documentos, banco, empresa), uma tela por vez em
    /// Pagina; cada etapa é salva no servidor ao avançar e a última abre os termos (TermoView).
    /// </summary>
    public class CadastroViewModel : BaseViewModel
    {
        /// <summary>
        /// The host view; Mostrar swaps its Content for each step.
        /// </summary>
        readonly ContentView pagina;
        readonly string[] titulos = { "Dados Pessoais", "Endereço", "Documentos", "Dados Bancários", "Empresa" };
        /// <summary>
        /// Zero-based step index from 0 to 4; the part number sent to the server is etapa + 1.
        /// </summary>
        int etapa;
        // Valores já verificados e salvos: voltar e avançar de novo não os acusa como já cadastrados.
        string emailSalvo;
        string cpfSalvo;

        /// <summary>
        /// Set by ShotCommand and required before step index 2 can advance, where both are opened
        /// as streams.
        /// </summary>
        public FileResult Pessoa { get; set; } = null;
        public FileResult CNH { get; set; } = null;

        private string titulo;
        public string Titulo
        {
            get => titulo;
            set => SetProperty(ref titulo, value);
        }

        private User u;
        public User U
        {
            get => u;
            set => SetProperty(ref u, value);
        }

        private string senha2;
        public string Senha2
        {
            get => senha2;
            set => SetProperty(ref senha2, value);
        }

        /// <summary>
        /// Only the parameters "CNH" and "Pessoa" take a photo; any other value returns after the
        /// camera check. A null result keeps any earlier photo of that kind.
        /// </summary>
        public ICommand ShotCommand => new Command(async (e) =>
        {
            string tipo = e as string;
            if (!Camera.CameraSupported)
            {
                await DisplayAlert("Sem Camera", "Não foi possível acessar a sua camera", "OK");
                return;
            }

            if (tipo != "CNH" && tipo != "Pessoa")
                return;

            var file = await Camera.TakePhotoAsync(0.6f, 1000, 60);
            if (file == null)
            {
                await DisplayAlert("Ooops!", "Error ao obter o arquivo, tente novamente", "OK");
                return;
            }
            if (tipo == "CNH")
                CNH = file;
            else
                Pessoa = file;
        });

        /// <summary>
        /// Carregando stays true through validation, upload and navigation, and finally clears it
        /// on every path, including the early returns.
        /// </summary>
        public ICommand AvancarCommand => new Command(async (e) =>
        {
            Carregando = true;
            try
            {
                if (!await EtapaValida())
                    return;

                // Streams are opened only at step index 2 (part 3); every other part sends null
                // for both photos, and EtapaValida has already made sure both files exist there.
                var user = await WebServices.CreateAccountParts(U, etapa + 1,
                    etapa == 2 ? await Pessoa.OpenReadAsync() : null,
                    etapa == 2 ? await CNH.OpenReadAsync() : null);
                // An ID of 0 counts as a failure, and the step does not change.
                if (user == null || user.ID == 0)
                {
                    await DisplayAlert("Ooops", "Ocorreu um erro ao realizar seu cadastro. Verifique sua conexão e tente novamente", "Ok");
                    return;
                }
                // As próximas etapas completam a mesma conta.
                U.ID = user.ID;
                if (etapa == 0) emailSalvo = U.Email;
                if (etapa == 2) cpfSalvo = U.Pf_cpf;

                // At index 4 the popup opens instead of advancing. etapa stays at 4, so closing
                // the popup and advancing again resends part 5.
                if (etapa == titulos.Length - 1)
                {
                    await PopupNavigation.Instance.PushAsync(new TermoView(this));
                    return;
                }
                etapa++;
                Mostrar();
            }
            catch (Exception ex)
            {
                // The full exception text is shown to the user.
                await DisplayAlert("Tivemos um problema", $"Veja mais em {ex}", "Ok");
            }
            finally
            {
                Carregando = false;
            }
        });

        /// <summary>
        /// Going back from step 0 leaves the page; from any other step it shows the previous step
        /// with U's values intact, since U is the same object.
        /// </summary>
        public ICommand VoltarCommand => new Command(async (e) =>
        {
            if (etapa == 0)
            {
                await PopAsync();
                return;
            }
            etapa--;
            Mostrar();
        });

        /// <summary>
        /// Chamado pelo TermoView ("Li e Concordo"): aceita os termos, salva a última parte (a conta
        /// fica aguardando aprovação), guarda o login e abre o HomeView.
        /// </summary>
        public async void Finalizar()
        {
            // This is async void, so every exception is caught inside because a caller cannot
            // await or catch it.
            Carregando = true;
            try
            {
                // Termo is set before part 6 (titulos.Length, one past the last step's part) is
                // sent, and it stays true even if the request fails.
                U.Termo = true;
                var user = await WebServices.CreateAccountParts(U, titulos.Length);
                if (user == null || user.ID == 0)
                {
                    await DisplayAlert("Ooops", "Ocorreu um erro ao realizar seu cadastro. Verifique sua conexão e tente novamente", "Ok");
                    return;
                }

                await EntrarNaHome(user);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Tivemos um problema", $"Veja mais em {ex}", "Ok");
            }
            finally
            {
                Carregando = false;
            }
        }

        //Confere os campos da etapa atual, com as mesmas mensagens do CriarConta
        async System.Threading.Tasks.Task<bool> EtapaValida()
        {
            // Only steps 0 and 2 are checked; steps 1, 3 and 4 always pass.
            if (etapa == 0)
            {
                if (string.IsNullOrWhiteSpace(U.Pf_nome) ||
                    string.IsNullOrWhiteSpace(U.Celular) ||
                    string.IsNullOrWhiteSpace(U.Email) ||
                    string.IsNullOrWhiteSpace(U.Senha))
                {
                    await DisplayAlert("Campos importantes ficaram em branco", "Verifique todos os dados antes de finalizar o cadastro", "Ok");
                    return false;
                }
                // This runs after the blank test, so Senha is not null here: five characters fail
                // and six pass.
                if (U.Senha.Length < 6)
                {
                    await DisplayAlert("Ooops", "Sua senha deve conter pelo menos 6 caracteres", "Ok");
                    U.Senha = string.Empty;
                    Senha2 = string.Empty;
                    // U não avisa mudanças: a tela relê U para limpar a senha.
                    OnPropertyChanged(nameof(U));
                    return false;
                }
                if (U.Senha != Senha2)
                {
                    await DisplayAlert("Ooops", "As senhas não coincidem. Preencha novamente", "Ok");
                    Senha2 = string.Empty;
                    return false;
                }
                // The server is asked only when the e-mail differs from the saved one, and a true
                // answer blocks the step.
                if (U.Email != emailSalvo && await WebServices.Verification(U.Email, "email"))
                {
                    await DisplayAlert("Ooops", "Email ou CPF já cadastrado", "OK");
                    return false;
                }
            }
            else if (etapa == 2)
            {
                if (string.IsNullOrWhiteSpace(U.Pf_cpf) ||
                    string.IsNullOrWhiteSpace(U.Pf_rg) ||
                    string.IsNullOrWhiteSpace(U.Pf_cnh))
                {
                    await DisplayAlert("Campos importantes ficaram em branco", "Verifique todos os dados antes de finalizar o cadastro", "Ok");
                    return false;
                }
                // Photos are checked after the text fields, the profile photo first.
                if (Pessoa == null)
                {
                    await DisplayAlert("Ooops", "Você precisa inserir uma foto para seu perfil", "Ok");
                    return false;
                }
                if (CNH == null)
                {
                    await DisplayAlert("Ooops", "Você precisa enviar a foto de sua CNH", "Ok");
                    return false;
                }
                if (U.Pf_cpf != cpfSalvo && await WebServices.Verification(U.Pf_cpf, "cpf"))
                {
                    await DisplayAlert("Ooops", "Email ou CPF já cadastrado", "OK");
                    return false;
                }
            }
            return true;
        }

        //Exibe a tela da etapa atual
        void Mostrar()
        {
            // etapa must be between 0 and 4, or the indexer throws; each call builds a new step
            // view.
            Titulo = titulos[etapa];
            switch (etapa)
            {
                case 0: pagina.Content = new CadastroPessoal(); break;
                case 1: pagina.Content = new CadastroEndereco(); break;
                case 2: pagina.Content = new CadastroDocumento(); break;
                case 3: pagina.Content = new CadastroBanco(); break;
                case 4: pagina.Content = new CadastroEmpresa(); break;
            }
        }

        /// <summary>
        /// Pagina is passed by ref, but only the reference it holds at this moment is stored.
        /// </summary>
        public CadastroViewModel(ref ContentView Pagina, User conta = null)
        {
            pagina = Pagina;
            Carregando = false;
            // Uma conta não concluída (do login) continua com seus dados, e-mail e CPF já são dela.
            U = conta ?? new User();
            emailSalvo = conta?.Email;
            cpfSalvo = conta?.Pf_cpf;
            // No step view is created here; pagina keeps whatever content the caller gave it.
            Titulo = titulos[0];
        }
    }
}
