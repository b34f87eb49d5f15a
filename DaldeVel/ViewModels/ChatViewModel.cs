/*
 * Holds one delivery's conversation for the chat screen. The constructor takes the chosen message
 * as the conversation's reference and loads all of that delivery's messages by Delivery_id.
 * Sending builds a message addressed to the other party and posts it; only on success is it
 * appended locally and the given ListView scrolled to it. Ativo and Place reflect whether the
 * delivery is still open.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using DaldeVel.Services;
using DaldeVel.Models;

namespace DaldeVel.ViewModels
{
    /// <summary>
    /// Conversa de uma entrega com a outra parte; só envia enquanto a entrega está aberta
    /// (PedidoStatus abaixo de 3).
    /// </summary>
    public class ChatViewModel : BaseViewModel
    {
        #region Props
        readonly Mensagem conversa;
        /// <summary>
        /// May be null; every scroll call goes through ?.
        /// </summary>
        readonly ListView lista;
        // A outra parte é quem não é o entregador: a última mensagem da lista pode ter vindo dele
        // ou ido para ele.
        readonly int para;

        string titulo;
        public string Titulo
        {
            get => titulo;
            set => SetProperty(ref titulo, value);
        }

        ObservableCollection<Mensagem> listMessages;
        public ObservableCollection<Mensagem> ListMessages
        {
            get => listMessages;
            set => SetProperty(ref listMessages, value);
        }

        /// <summary>
        /// Separate from Carregando and set only while the history loads.
        /// </summary>
        bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        string place;
        public string Place
        {
            get => place;
            set => SetProperty(ref place, value);
        }

        string outText;
        public string OutText
        {
            get => outText;
            set => SetProperty(ref outText, value);
        }

        bool ativo;
        public bool Ativo
        {
            get => ativo;
            set => SetProperty(ref ativo, value);
        }
        #endregion

        /// <summary>
        /// Blank or whitespace-only text sends nothing. The new message takes the delivery's id and
        /// status from conversa and the sender's name from the current user.
        /// </summary>
        public ICommand SendCommand => new Command(async () =>
        {
            if (string.IsNullOrWhiteSpace(OutText))
                return;

            var mensagem = new Mensagem
            {
                Texto = OutText,
                Data = DateTime.Now,
                Delivery_id = conversa.Delivery_id,
                User_id = Helpers.CurrentUser.ID,
                For_id = para,
                NomeUser = Helpers.CurrentUser.Nome_visivel,
                PedidoStatus = conversa.PedidoStatus
            };

            try
            {
                // On false or an exception the text is kept and the alert below is shown; on
                // success the method returns before reaching it.
                if (await WebServices.PostMessage(mensagem))
                {
                    OutText = string.Empty;
                    // The message is added locally rather than reloaded, with the phone's local
                    // time as Data.
                    ListMessages.Add(mensagem);
                    lista?.ScrollTo(mensagem, ScrollToPosition.End, true);
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            await DisplayAlert("Ooops", "Não foi possível enviar sua mensagem, verifique sua conexão e tente novamente", "Ok");
        });

        public ChatViewModel(Mensagem mensagem, ListView listView)
        {
            conversa = mensagem;
            lista = listView;
            // If the message was not sent to the current user, its recipient is the other party;
            // otherwise its sender is. For user 7, a message 7→12 gives 12, and a message 12→7
            // also gives 12.
            para = mensagem.For_id != Helpers.CurrentUser.ID ? mensagem.For_id : mensagem.User_id;
            Titulo = mensagem.NomeUser;
            // A status of 3 or above counts as closed: 2 is open and 3 is closed.
            Ativo = mensagem.PedidoStatus < 3;
            Place = Ativo ? "Escreva sua mensagem" : "Entrega encerrada";
            ListMessages = new ObservableCollection<Mensagem>();
            Carregando = false;

            // Init is async void and not awaited, so the constructor returns before any messages
            // arrive.
            Init();
        }

        //Carrega as mensagens da entrega
        async void Init()
        {
            IsBusy = true;
            try
            {
                var mensagens = await WebServices.GetChatHistoric(conversa.Delivery_id);
                // A null result leaves the list as it was, while an empty one replaces it and
                // skips the scroll.
                if (mensagens != null)
                {
                    ListMessages = new ObservableCollection<Mensagem>(mensagens);
                    // Jumps to the last message without animation.
                    if (mensagens.Count > 0)
                        lista?.ScrollTo(mensagens[mensagens.Count - 1], ScrollToPosition.End, false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Erro ao carregar as mensagens: {e}");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
