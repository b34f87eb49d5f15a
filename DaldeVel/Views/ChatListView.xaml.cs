/*
 * Code-behind for a Xamarin.Forms page showing a chat list; both constructors load the XAML layout
 * and hook the list's selection event, which clears each selection right after a tap.
 */
using DaldeVel.ViewModels;
using DaldeVel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatListView : ContentPage
    {
        public ChatListView()
        {
            InitializeComponent();

            ChatList.ItemSelected += ChatList_ItemSelected;
        }

        public ChatListView(Mensagem mensagem)
        {
            InitializeComponent();

            ChatList.ItemSelected += ChatList_ItemSelected;
        }

        private void ChatList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if(e.SelectedItem != null)
            {
                // Clearing the selection raises ItemSelected again with a null item; the null
                // check above stops that second call from recursing.
                ChatList.SelectedItem = null;
            }
        }
    }
}
