/*
 * Runs the side menu of the home screen. The nested view model supplies the courier's display
 * name, a version label and the menu entries, and opens the matching page whenever MenuItem is set
 * to a non-null item. The page clears the list's selection after each pick. Logout asks for
 * confirmation, erases the stored login and local config, and replaces the main page with a fresh
 * login navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using DaldeVel.ViewModels;
using System.Collections.ObjectModel;
using System;
using DaldeVel.Services;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeViewMaster : ContentPage
    {
        public HomeViewMaster()
        {
            InitializeComponent();

            // The view model is created here, so every new HomeViewMaster gets its own menu state
            // rather than a shared one.
            BindingContext = new HomeViewMasterViewModel();
            MenuItemsListView.ItemSelected += MenuItemsListView_ItemSelected;
        }

        void MenuItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again with a null item, and this
            // check stops that second call from looping; clearing the selection lets the same
            // entry be tapped again.
            if (e.SelectedItem != null)
            {
                MenuItemsListView.SelectedItem = null;
            }
        }

        public class HomeViewMasterViewModel : BaseViewModel
        {
            public string Version { get; set; }
            public ObservableCollection<HomeViewMenuItem> MenuItems { get; set; }
            private HomeViewMenuItem menuItem;
            public HomeViewMenuItem MenuItem
            {
                get { return menuItem; }
                set
                {
                    // SetProperty runs before navigation, so bound views see the new value even if
                    // AbrirMenu is still awaiting a push.
                    SetProperty(ref menuItem, value);

                    if (value != null)
                        AbrirMenu(value);
                }
            }
            public string NomeEntregador { get; set; }

            async void AbrirMenu(HomeViewMenuItem item)
            {
                // Entries are matched by exact Title text, so a title renamed in the constructor
                // list must also be renamed here, or tapping it does nothing.
                switch (item.Title)
                {
                    case "Meu Perfil":
                        await PushAsync<PerfilViewModel>(); break;
                    case "Meus Ganhos":
                        await PushAsync<GanhosViewModel>(); break;
                    case "Histórico de Entregas":
                        await PushAsync<HistoricoViewModel>(); break;
                    case "Histórico de Conversas":
                        await PushAsync<ChatListViewModel>(); break;
                    case "Ocorrências":
                        await DisplayAlert("Ooops", "Aba em construção", "Ok"); break;
                    case "Veículo(s)":
                        await PushAsync<MeusVeiculosViewModel>(); break;
                }
            }

            public ICommand LogoutCommand => new Command(async (e) =>
            {
                if (await DisplayAlert("Tem certeza?", "Você está preste a sair da sua conta neste dispositivo, deseja prosseguir?", "Sim", "Não"))
                {
                    // Credentials and local config are removed before the page swap, so the login
                    // screen starts with no saved session.
                    Helpers.LoginDados("", "", Helpers.DadosAcao.Apagar);
                    await (await LocalServices.Instance).DeleteItemAsync(Helpers.LocalConfig);
                    App.Clean();
                    Application.Current.MainPage = new NavigationPage(new LoginView());
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }
            });

            public HomeViewMasterViewModel()
            {
                // Helpers.CurrentUser must already be set before this view model is built, or
                // reading Nome_visivel throws.
                NomeEntregador = Helpers.CurrentUser.Nome_visivel;

                MenuItems = new ObservableCollection<HomeViewMenuItem>(new[]
                {
                    new HomeViewMenuItem { Id = 0, Title="Meu Perfil", Img="infos.png" },
                    new HomeViewMenuItem { Id = 1, Title="Histórico de Entregas", Img="deliveries.png" },
                    new HomeViewMenuItem { Id = 2, Title="Meus Ganhos", Img="valores.png" },
                    new HomeViewMenuItem { Id = 3, Title="Histórico de Conversas", Img="chat.png" },
                    new HomeViewMenuItem { Id = 4, Title="Veículo(s)", Img="moto.png" }
                });

                // For example, if App.Versao is "1.4", the label reads "Versão: 1.4".
                Version = "Versão: " + App.Versao;
            }
        }
    }
}
