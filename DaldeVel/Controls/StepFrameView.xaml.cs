/*
 * Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepFrameView : ContentView
    {
        public StepFrameView()
        {
            // Builds the XAML-defined child elements.
            InitializeComponent();
        }
    }
}
