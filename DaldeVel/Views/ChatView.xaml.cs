/*
 * Chat page that passes sending to ChatViewModel and keeps the message list scrolled to its newest
 * entry. The constructor that takes a message runs the parameterless one first, so the list and
 * entry handlers are wired before the view model is built around MessagesListView. Sending from
 * the keyboard and tapping both end with the same scroll to the last message.
 */
using DaldeVel.Models;
using DaldeVel.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatView : ContentPage
    {
        ChatViewModel vm;
        public ChatView()
        {
            InitializeComponent();
            MessagesListView.ItemSelected += Lista_ItemSelected;
            EntryOut.ReturnCommand = new Command(SendText);
            EntryOut.ReturnType = ReturnType.Send;
        }

        public ChatView(Mensagem mensagem) : this()
        {
            BindingContext = vm = new ChatViewModel(mensagem, MessagesListView);
        }

        void Lista_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection is cleared as soon as it is set, so no message stays highlighted; this
            // check stops the reset itself from looping.
            if (e.SelectedItem != null)
            {
                MessagesListView.SelectedItem = null;
            }
        }

        public void SendText()
        {
            // Reads the current BindingContext rather than relying on the field, so the command
            // comes from whatever view model the page is bound to now.
            vm = BindingContext as ChatViewModel;
            vm.SendCommand.Execute(null);
            // The last item is read only after the send command runs, so the list scrolls to the
            // newest item; LastOrDefault gives null when the list is empty.
            var lastmessage = MessagesListView.ItemsSource.Cast<Mensagem>().LastOrDefault();
            MessagesListView.ScrollTo(lastmessage, ScrollToPosition.End, true);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
           EntryOut.Focus();
            var lastmessage = MessagesListView.ItemsSource.Cast<Mensagem>().LastOrDefault();
            MessagesListView.ScrollTo(lastmessage, ScrollToPosition.End, true);
        }
    }
}
