/*
 * Shows the driver's delivery history for one month and year, grouped by day, and lets a delivery
 * be reopened. Changing Mes or Ano calls ReloadList, which fetches that period and replaces
 * ListDelivery. The ListDelivery setter rebuilds the grouped ListDeliveryG that the page shows.
 * Carregando is a guard shared by ReloadList and AbrirDelivery: while it is true reloads are
 * skipped, and both methods reload in finally if the month or year changed while they ran.
 */
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DaldeVel.ViewModels
{
    public class HistoricoViewModel : BaseViewModel
    {
        public ObservableCollection<DeliveryHome> listDelivery;
        private int corridas;
        private double km;
        private TimeSpan tempo;
        public ObservableCollection<DeliveryHome> ListDelivery
        {
            get => listDelivery;
            set
            {
                // Each new list is regrouped: items are ordered by Data descending and grouped by
                // day of month as a string, so deliveries on the 17th and the 3rd give groups "17"
                // then "3". A null list gives an empty grouping rather than a null one.
                SetProperty(ref listDelivery, value);
                if (value == null)
                {
                    ListDeliveryG = new ObservableCollection<Grouping<string, DeliveryHome>>();
                    return;
                }
                var listaComGrupo = ListDelivery
                    .OrderByDescending(del => del.Data)
                    .GroupBy(del => del.Data.Day.ToString())
                    .Select(delGroup => new Grouping<string, DeliveryHome>(delGroup.Key, delGroup, "Dia"));

                ListDeliveryG = new ObservableCollection<Grouping<string, DeliveryHome>>(listaComGrupo);
            }
        }
        public int Corridas
        {
            get => corridas;
            set => SetProperty(ref corridas, value);
        }
        public double KM
        {
            get => km;
            set => SetProperty(ref km, value);
        }
        public TimeSpan Tempo
        {
            get => tempo;
            set => SetProperty(ref tempo, value);
        }

        /// <summary>
        /// Backed by the four-element turnos array declared below.
        /// </summary>
        public int[] Turnos { set => SetProperty(ref turnos, value); get => turnos; }

        private ObservableCollection<Grouping<String, DeliveryHome>> listDeliveryG;
        private DeliveryHome deliverySelecionado;
        private HistConf dados;
        private Mes mes;
        private int ano;

        public ObservableCollection<Grouping<String, DeliveryHome>> ListDeliveryG
        {
            get => listDeliveryG;
            set => SetProperty(ref listDeliveryG, value);
        }
        public DeliveryHome DeliverySelecionado
        {
            get => deliverySelecionado;
            set
            {
                // Selecting a delivery runs AbrirDelivery; null selections are ignored.
                SetProperty(ref deliverySelecionado, value);
                if (value != null)
                {
                    AbrirDelivery(value);
                }
            }
        }
        public HistConf Dados
        {
            get => dados;
            set => SetProperty(ref dados, value);
        }

        /// <summary>
        /// The setter reloads even when the value is unchanged; during Init the reload is skipped,
        /// as Carregando is still true.
        /// </summary>
        public Mes Mes
        {
            get => mes;
            set
            {
                SetProperty(ref mes, value);
                ReloadList();
            }
        }
        public int Ano
        {
            get => ano;
            set
            {
                SetProperty(ref ano, value);
                ReloadList();
            }
        }

        private async void AbrirDelivery(DeliveryHome delivery)
        {
            Carregando = true;
            // Mes and Ano are captured so the finally block can catch up on a month or year picked
            // while this ran.
            var mesInicial = Mes; var anoInicial = Ano;
            try
            {
                var rqDelivery = await WebServices.GetDeliveryHomeAsync(delivery.ID);
                if (rqDelivery.RequestStatus == Request.Status.Ok)
                {
                    var del = rqDelivery.Dados;
                    // Situacao above 2 shows the route popup, which needs at least two addresses,
                    // so a single address gives the no-route alert. Otherwise the delivery is
                    // resumed on the home page.
                    if (del.Situacao > 2)
                    {
                        if (del.Addresses.Count < 2)
                        {
                            await DisplayAlert("Ooops", "Não há rota para exibir", "Ok");
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new ListaEnderecosView(del));
                        return;
                    }
                    // The delivery is added to the home list only when no item has the same ID, so
                    // reopening it makes no duplicate; it is then selected and started.
                    if (!Helpers.CurrentHome.Deliveries.Any((d) => { return d.ID == del.ID; }))
                    {
                        Helpers.CurrentHome.Deliveries.Add(del);
                    }
                    Helpers.CurrentHome.DeliverySelect(del, true);
                    Helpers.CurrentHome.SwitchChange(true, false);
                    Helpers.CurrentHome.StartDelivery();
                    await PopToRootAsync(true);
                    return;
                }
                else if (rqDelivery.RequestStatus == Request.Status.Empy)
                {
                    await DisplayAlert("GALNEVEX", "Entre em contato com a central para obter mais informação", "Ok");
                    return;
                }
                await DisplayAlert("Ooops", "Verifique sua rede e tende novamente", "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", $"Tivemos um problema, veja mais em: {ex}", "Ok");
            }
            finally
            {
                Carregando = false;
                if (Mes != mesInicial || Ano != anoInicial) ReloadList();
            }

        }

        /// <summary>
        /// Skips the call while a load or a delivery opening is in progress; a month or year
        /// picked meanwhile is loaded once that ends.
        /// </summary>
        private async void ReloadList()
        {
            if (Carregando) return;
            Carregando = true;
            var mesInicial = Mes; var anoInicial = Ano;
            try
            {
                // The month is sent as Mes.Valor together with the year; an Ok answer replaces
                // ListDelivery and so regroups the page.
                var result = await WebServices.GetHistoric("null", Mes.Valor, Ano);
                if (result.RequestStatus == Request.Status.Ok)
                {
                    ListDelivery = new ObservableCollection<DeliveryHome>(result.Dados);
                    return;
                }
                else if (result.RequestStatus == Request.Status.Empy)
                {
                    await DisplayAlert("Ooops", "Não foi encontrado nenhum valor para esta data", "Ok");
                    return;
                }
                await DisplayAlert("Ooops", "Verifique sua rede e tende novamente", "Ok");
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and the list stays as it was.
                Console.WriteLine(ex);
                return;
            }
            finally
            {
                Carregando = false;
                // For example, if the user picks April while March is loading, Mes now differs
                // from the captured March, so one more reload runs for April with Carregando
                // already false.
                if (Mes != mesInicial || Ano != anoInicial) ReloadList();
            }
        }

        /// <summary>
        /// Backing store for Turnos: four entries, all zero until set.
        /// </summary>
        int[] turnos = new int[4];

        public HistoricoViewModel()
        {
            Init();
        }

        /// <summary>
        /// Carregando starts true, so the Mes and Ano setters skip their reloads, and Carregando =
        /// false lets the final explicit ReloadList run once with both values set.
        /// </summary>
        private void Init()
        {
            // The month index is Month - 1, so in May (5) it takes Calendario.Meses[4].
            Mes = Calendario.Meses[DateTime.Now.Month - 1];
            Ano = DateTime.Now.Year;
            Carregando = false;
            ReloadList();
        }
    }
}
