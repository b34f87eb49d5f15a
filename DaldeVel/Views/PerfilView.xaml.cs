using DaldeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerfilView : ContentPage
    {
        /// <summary>
        /// Builds the page from its compiled XAML; no binding context is set here.
        /// </summary>
        public PerfilView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // O view model troca a foto desta imagem depois de enviar uma nova.
            (BindingContext as PerfilViewModel)?.SetImg(ref Img);
        }
    }
}
