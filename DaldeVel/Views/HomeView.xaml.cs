/*
 * Flyout home page that needs two back presses within two seconds to exit; the second press stops
 * the IStartService dependency before leaving.
 */
using DaldeVel.Controls;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : FlyoutPage
    {
        /// <summary>
        /// Set by a first back press and cleared two seconds later.
        /// </summary>
        bool sair;

        public HomeView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (sair)
            {
                DependencyService.Get<IMessage>().ToaskMessage("Modo entregador sendo encerrado. Até logo");
                DependencyService.Get<IStartService>().Stop("");
                // Returning false lets default back handling proceed.
                return false;
            }

            DependencyService.Get<IMessage>().ToaskMessage("Precione novamente para sair");
            sair = true;
            // Clears the flag after 2000 ms, so a later press starts over.
            Task.Delay(2000).ContinueWith((t) => { sair = false; });
            return true;
        }
    }
}
