using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using DaldeVel.Services;
using DaldeVel.Models;
using DaldeVel.Views;

namespace DaldeVel.ViewModels
{
    /// <summary>
    /// Lista as conversas do entregador (a última mensagem de cada uma); escolher uma abre o ChatView.
    /// </summary>
    public class ChatListViewModel : BaseViewModel
    {
        #region Props
        ObservableCollection<Mensagem> listChat;
        public ObservableCollection<Mensagem> ListChat
        {
            get => listChat;
            set
            {
                SetProperty(ref listChat, value);
            }
        }

        Mensagem selectedChat;
        public Mensagem SelectedChat
        {
            get => selectedChat;
            set
            {
                SetProperty(ref selectedChat, value);
                // A lista limpa a seleção logo depois, o null não abre nada.
                if (value != null)
                    AbrirChat(value);
            }
        }
        #endregion

        private async void AbrirChat(Mensagem mensagem)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ChatView(mensagem), true);
        }

        public ICommand ReloadCommand => new Command(() =>
        {
            Init();
        });

        public ChatListViewModel()
        {
            ListChat = new ObservableCollection<Mensagem>();

            Init();
        }

        //Busca as conversas (entrega 0: a última mensagem de cada conversa)
        async void Init()
        {
            Carregando = true;
            try
            {
                // Sem conversas o servidor responde vazio e a lista fica vazia.
                var conversas = await WebServices.GetChatHistoric();
                ListChat = conversas != null ? new ObservableCollection<Mensagem>(conversas) : new ObservableCollection<Mensagem>();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Erro ao buscar as conversas: {e}");
            }
            finally
            {
                Carregando = false;
            }
        }
    }
}
