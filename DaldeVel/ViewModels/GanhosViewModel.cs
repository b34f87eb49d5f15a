/*
 * Shows the driver's earnings: a summary (Dados), a list of payments and a list of billing
 * movements, all loaded once when the view model is built. Picking a payment fetches its delivery
 * and address list and opens them in the address popup. Picking a movement pushes
 * HistoricoDetalhesViewModel with it, and that view model loads the payments for its invoice.
 * Carregando is raised during the loads and during the delivery lookup.
 */
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DaldeVel.ViewModels
{
    public class GanhosViewModel : BaseViewModel
    {
        public ObservableCollection<Pagamento> listPagamento;
        private Pagamento pagamentoSelecionado;
        private HistConf dados;
        public ObservableCollection<Pagamento> ListaPagamento
        {
            get => listPagamento;
            set => SetProperty(ref listPagamento, value);
        }
        public Pagamento PagamentoSelecionado
        {
            get => pagamentoSelecionado;
            set
            {
                // Selecting a payment runs AbrirDelivery on it; a null selection, as when the
                // selection is cleared, does nothing.
                SetProperty(ref pagamentoSelecionado, value);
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

        public ObservableCollection<Movimentacao> listMovimentacao;
        private Movimentacao movimentacaoSelecionado;
        public ObservableCollection<Movimentacao> ListMovimentacao
        {
            get => listMovimentacao;
            set => SetProperty(ref listMovimentacao, value);
        }

        public Movimentacao MovimentacaoSelecionado
        {
            get => movimentacaoSelecionado;
            set
            {
                // Selecting a movement opens its details page; null selections are ignored.
                SetProperty(ref movimentacaoSelecionado, value);
                if (value != null)
                {
                    AbrirMovimentacao(value);
                }
            }
        }
        /// <summary>
        /// Needs two successful calls: first the delivery by Id_delivery, then its address list,
        /// which is attached to the delivery before the popup is pushed. A failed address call
        /// stops before the popup, and an Empy delivery answer shows a no-data alert.
        /// </summary>
        private async void AbrirDelivery(Pagamento pagamento)
        {
            Carregando = true;
            try
            {
                var rq = await WebServices.GetDeliveryHomeAsync(pagamento.Id_delivery);
                if (rq.RequestStatus == Request.Status.Ok)
                {
                    var del = rq.Dados;
                    var addresses = await WebServices.GetDeliveryAddress(pagamento.Id_delivery);
                    if (addresses.RequestStatus != Request.Status.Ok)
                    {
                        await DisplayAlert("Ooops", "Ocorreu uma falha ao conectar com o servidor, verifique sua rede e tente novamente", "Ok");
                        return;
                    }
                    del.Addresses = addresses.Dados;
                    await PopupNavigation.Instance.PushAsync(new ListaEnderecosView(del));
                }
                else if (rq.RequestStatus == Request.Status.Empy)
                {
                    await DisplayAlert("Ooops", "Não há dados para serem exibidos", "Ok");
                }
                else
                {
                    await DisplayAlert("Ooops", "Verifique sua conexão e tente novamente", "Ok");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", $"Tivemos um problema, veja mais em: {ex}", "Ok");
            }
            finally
            {
                Carregando = false;
            }
        }
        /// <summary>
        /// Hands the movement to the details view model, whose constructor takes a Movimentacao and
        /// loads that invoice's payments.
        /// </summary>
        public async void AbrirMovimentacao(Movimentacao Movimentacao)
        {
            await PushAsync<HistoricoDetalhesViewModel>(Movimentacao);
        }
        /// <summary>
        /// Opens vehicle registration; it does not touch the lists on this page.
        /// </summary>
        public ICommand CadastrarCommand => new Command(async (e) =>
        {
            await PushAsync<CadastrarVeiculoViewModel>();
            return;
        });
        public GanhosViewModel()
        {
            // Init is async void, so it returns at its first await and the constructor goes on
            // before any data arrives.
            Init();
            Carregando = false;
        }



        /// <summary>
        /// Loads in sequence: the summary first, and payments and then history only when the
        /// summary is Ok. A payment answer of Error stops before the history. Any other non-Ok
        /// payment status leaves ListaPagamento unset and still goes on to load the history.
        /// </summary>
        private async void Init()
        {
            Carregando = true;
            try
            {
                var rqHistConf = await WebServices.GetMyPay();
                if (rqHistConf.RequestStatus == Request.Status.Ok)
                {
                    Dados = rqHistConf.Dados;
                    var rqPag = await WebServices.GetPayment("null");
                    if (rqPag.RequestStatus == Request.Status.Ok)
                    {
                        // Payments and movements are both shown newest first, ordered by their
                        // Data descending.
                        ListaPagamento = new ObservableCollection<Pagamento>(rqPag.Dados.OrderByDescending((p) => { return p.Data; }));
                    }
                    else if (rqPag.RequestStatus == Request.Status.Error)
                    {
                        await DisplayAlert("Ooops", "Falha ao comunidar com o servidor, tente novamente", "Ok");
                        return;
                    }

                    var resultHis = await WebServices.GetHistoric();
                    // GetHistoric returns the collection itself; a null result leaves
                    // ListMovimentacao unset and shows no alert.
                    if (resultHis != null)
                    {
                        ListMovimentacao = new ObservableCollection<Movimentacao>(resultHis.OrderByDescending((p) => { return p.Data; }));
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Ooops", "Falha ao comunidar com o servidor, tente novamente", "Ok");
                }
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are written to the console and shown to the user as a generic server
                // failure.
                Console.WriteLine(ex);
                await DisplayAlert("Ooops", "Falha ao comunidar com o servidor, tente novamente", "Ok");
                return;
            }
            finally
            {
                Carregando = false;
            }
        }
    }
}
