/*
 * Code-behind for a Xamarin.Forms ViewCell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextIn : ViewCell
    {
        public TextIn()
        {
            // Builds the XAML-declared view; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
