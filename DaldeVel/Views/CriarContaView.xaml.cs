/*
 * Code-behind for a XAML page; its constructor only loads the XAML-declared layout.
 */
using DaldeVel.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriarContaView : ContentPage
    {
        public CriarContaView()
        {
            // Creates the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
