/*
 * Code-behind for a page that only loads its compiled XAML layout, with no other logic.
 */
using DaldeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinhaContaView : ContentPage
    {
        public MinhaContaView()
        {
            InitializeComponent();
        }
    }
}
