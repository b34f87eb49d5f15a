using Newtonsoft.Json;
using SQLite;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.ViewModels;
using DaldeVel.Views;

namespace DaldeVel.Services
{
    //Classe responsavel por funçoes repetitivas
    public static class Helpers
    {
        #region Propriedades
        //dados
        public const string DatabaseFilename = "i9ent.db3";
        /// <summary>
        /// SharedCache is set because several connections can open the same file.
        /// </summary>
        public const SQLiteOpenFlags Flags =
            // open the database in read/write mode
            SQLiteOpenFlags.ReadWrite |
            // create the database if it doesn't exist
            SQLiteOpenFlags.Create |
            // enable multi-threaded database access
            SQLiteOpenFlags.SharedCache;

        //Dados locais salvo
        public static ConfigLocal LocalConfig { get; set; }

        //Dados do usuario logado
        private static User currentUser;
        public static User CurrentUser
        {
            get
            {
                return currentUser;
            }
            set
            {
                currentUser = value;

            }
        }

        //Veiculo do usuário
        static Veiculo currentvehicle;
        public static Veiculo CurrentVehicle
        {
            get
            {
                return currentvehicle;
            }
            set
            {
                currentvehicle = value;

            }
        }

        /// <summary>
        /// Returns "" whenever no vehicle or model is set, so callers can show the result without
        /// checks.
        /// </summary>
        public static string GetVehicleName()
        {
            try
            {
                if (CurrentVehicle == null || string.IsNullOrEmpty(CurrentVehicle.Modelo))
                {
                    return "";
                }

                return CurrentVehicle.Modelo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return "";
            }
        }



        static bool isOpen;
        public static bool IsOpen 
        { 
            get => isOpen; 
            set => isOpen = value;
        }


        //Definições dados
        public static ViewModels.HomeViewModel CurrentHome { get; set; }

        #endregion

        #region Propriedades Get/Set

        public static Config Config { get; set; }

        //Obtém o caminho do banco de dados
        public static string DatabasePath =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                DatabaseFilename);

        #endregion

        //Salva localmente os dados do login
        public static SimpleUser LoginDados(string Email = "", string Senha = "", DadosAcao Acao = DadosAcao.Ler)
        {
            // The file name "config.txt" is also used as the SecureStorage key.
            string basefile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "config.txt");
            string chave = Path.GetFileName(basefile);
            
            SimpleUser usuario = new SimpleUser("", "", false);
            if (Acao == Helpers.DadosAcao.Ler)
            {
                //Le os dados do armazenamento seguro do sistema
                var dados = SecureStorage.GetAsync(chave).GetAwaiter().GetResult();
                // SecureStorage gives null when the key is missing; then the plain file is read,
                // its content moved into SecureStorage and the file emptied. If the file does not
                // exist, File.ReadAllText throws.
                if (dados == null)
                {
                    //Le arquivo gravado por versões anteriores e move os dados para o armazenamento seguro
                    dados = File.ReadAllText(basefile);
                    if (dados != "")
                    {
                        SecureStorage.SetAsync(chave, dados).GetAwaiter().GetResult();
                        File.WriteAllText(basefile, "");
                    }
                }
                // An empty result means nothing is stored and gives Ok false.
                if(dados == "")
                    return new SimpleUser("", "", false);

                usuario = JsonConvert.DeserializeObject<SimpleUser>(dados);  
            }
            else if (Acao == DadosAcao.Gravar)
            {
                //Grava no armazenamento seguro do sistema
                var dados = JsonConvert.SerializeObject(new SimpleUser(Email, Senha, true));
                SecureStorage.SetAsync(chave, dados).GetAwaiter().GetResult();
                // Emptying the file stops a later read from bringing back credentials that are out
                // of date.
                File.WriteAllText(basefile, "");
            }
            else if(Acao == DadosAcao.Apagar)
            {
                SecureStorage.Remove(chave);
                File.WriteAllText(basefile, "");
            }

            return usuario;
        }
        public enum DadosAcao
        {
            Ler,
            Gravar,
            Apagar
        }

        /// <summary>
        /// A stored login (Ok) gives Login.Out and none gives Login.In; any exception, such as a
        /// missing file, gives Unknow.
        /// </summary>
        public static Login IsLoggedIn
        {
            get
            {
                try
                {
                    //Acha os dados
                    if (LoginDados().Ok)
                    {
                        return Login.Out;
                    }
                    else
                    {
                        return Login.In;
                    }
                }
                catch (Exception)
                {
                    return Login.Unknow;
                }
            }
        }
        public enum Login
        {
            Out,
            In,
            Unknow,
        }

        public enum NavModo
        {
            Interno,
            Externo
        }

        //Abre os termos
        public static async void AbrirTermo()
        {
            //Abre o app termos no navegador
            string url = "https://zetaexpress.example/termos-e-condicoes/";
            // A failure to open still leaves the URL readable in the alert.
            if (!await OpenURL(url))
            {
                await BaseViewModel.DisplayAlert("Oops", $"Não foi possível abrir os termos de uso, você pode ver pelo link\n{url}."
                    , "Processeguir");
            }
        } 

        /// <summary>
        /// Abre uma URL no aplicativo
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="modo">Modo de exibição a ser exibido o link</param>
        /// <returns></returns>
        public static async Task<bool> OpenURL(string url, NavModo modo = NavModo.Interno)
        {
            bool ok = false;
            //Redireciona para o link
            switch (modo)
            {
                case NavModo.Interno:
                    //Abre o navegador embutido do aplicativo
                    ok = await Browser.OpenAsync(new Uri(url), new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Default,
                    });


                    break;
                case NavModo.Externo:
                    //Abre a URL no navegador padrão
                    ok = await Launcher.TryOpenAsync(new Uri(url));

                    break;

            }
            return ok;

        }

        //Busca por novas entregas
        public static async Task<bool> SearchNewDelivery(int ID)
        {
            //Em teste, busca por entregas com base no ID da delivery, caso esteja disponível exibe ela, caso contrario ignora
            try
            {
                var location = await BaseViewModel.GetLocation();
                if (location.Item1)
                {
                    //Busca no servidor uma nova entrega próxima

                    var response = await WebServices.GetDeliveryAsync(location.Item2.Latitude, location.Item2.Longitude, ID);

                    if (response.RequestStatus == Request.Status.Ok)
                    {
                        //Exibe a entrega com link
                        CurrentHome.ShowNewDelivery(response.Dados);
                        return true;
                    }
                    return false;

                }

                return false;
            }
            catch (Exception)
            { 
                return false;
            }
        }

        //Abre uma página específica no aplicativo
        public static async void OpenPage(string page)
        {
            try
            {
                //Verifica se veio algo
                if(string.IsNullOrEmpty(page))
                {
                    return;
                }

                //Verifica se é uma página válida? Não, passa oq veio e la trata.
                
                if(page.Substring(0,3) == "del")
                {
                    await SearchNewDelivery(Int32.Parse(page.Substring(3)));
                    return;
                }

                //Abre a página
                await BaseViewModel.PushStaticAsync(page);
            }
            catch(Exception e )
            {
                Console.WriteLine($"Erro em OpenPage {e}");
                return;
            }
            finally
            {
                //Limpa o link caso ele tenha funcionado ou nao
                App.Link = "";
            }
        }
    }
}
