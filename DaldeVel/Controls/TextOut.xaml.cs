/*
 * Code-behind for a XAML-defined ViewCell; its constructor only loads the compiled XAML layout.
 */
using DaldeVel.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextOut : ViewCell
    {
        public TextOut()
        {
            // Named XAML elements stay unset until this call builds the declared layout.
            InitializeComponent();
        }
    }
}
