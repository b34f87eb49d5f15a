/*
 * Lists the payments of one invoice (Movimentacao.Fatura), loaded when the view model is built
 * with a Movimentacao, and acts on a chosen payment's delivery. A delivery with Situacao above 2
 * opens its route addresses in a popup. An earlier one is handed to the shared home page, which
 * starts it, and navigation pops back to the root.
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
    public class HistoricoDetalhesViewModel : BaseViewModel
    {
        public ObservableCollection<Pagamento> listDelivery;
        private Pagamento deliverySelecionado;
        public ObservableCollection<Pagamento> ListDelivery
        {
            get => listDelivery;
            set => SetProperty(ref listDelivery, value);
        }
        public Pagamento DeliverySelecionado
        {
            get => deliverySelecionado;
            set
            {
                // Selecting a payment runs AbrirDelivery; null selections are ignored.
                SetProperty(ref deliverySelecionado, value);
                if (value != null)
                {
                    AbrirDelivery(value);
                }
            }
        }

        private Movimentacao Movimentacao { get; set; }
        /// <summary>
        /// Titulo reads Movimentacao.Fatura, so it needs the Movimentacao given by the second
        /// constructor.
        /// </summary>
        public string Titulo => $"Fatura {Movimentacao.Fatura}";
        public HistoricoDetalhesViewModel()
        {
        }
        public HistoricoDetalhesViewModel(Movimentacao Movimentacao)
        {
            // Carregando is raised before Init so the page shows loading from the start; Init sets
            // it again and lowers it when done.
            Carregando = true;
            this.Movimentacao = Movimentacao;
            Init();
        }

        /// <summary>
        /// The invoice's payments are sorted by Fatura descending. An Empy answer matches neither
        /// branch, so ListDelivery stays as it was and no alert is shown.
        /// </summary>
        private async void Init()
        {
            Carregando = true;
            try
            {

                var listDeliveries = await WebServices.GetPayment(Movimentacao.Fatura);
                if (listDeliveries.RequestStatus == Request.Status.Ok)
                {
                    ListDelivery = new ObservableCollection<Pagamento>(listDeliveries.Dados.OrderByDescending((p) => { return p.Fatura; }));
                }
                else if (listDeliveries.RequestStatus == Request.Status.Error)
                {
                    await DisplayAlert("Ooops", "Falha ao comunicar com o servidor, verifique sua conexão e tente novamente", "Ok");
                    return;
                }
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await DisplayAlert("Ooops", "Falha ao comunicar com o servidor, verifique sua conexão e tente novamente", "Ok");
                return;
            }
            finally
            {
                Carregando = false;
            }
        }
        /// <summary>
        /// Entries whose Id_delivery is 0 are ignored silently.
        /// </summary>
        private async void AbrirDelivery(Pagamento info)
        {
            Carregando = true;
            try
            {

                if (info.Id_delivery != 0)
                {
                    var rqDelivery = await WebServices.GetDeliveryHomeAsync(info.Id_delivery);
                    // Any answer but Ok stops here: an Empty one carries only a blank delivery.
                    if (rqDelivery.RequestStatus != Request.Status.Ok)
                    {
                        await DisplayAlert("Ooops", "Verifique sua conexão e tente novamente", "Ok");
                        return;
                    }

                    var del = rqDelivery.Dados;
                    // Situacao above 2 is shown as a route; 2 or less resumes the delivery as the
                    // current one on the home page.
                    if (del.Situacao > 2)
                    {
                        var rqAddresses = await WebServices.GetDeliveryAddress(info.Id_delivery);
                        // The addresses come from a separate call and are attached to the delivery
                        // before the popup opens.
                        if (rqAddresses.RequestStatus == Request.Status.Ok)
                        {
                            del.Addresses = rqAddresses.Dados;
                            await PopupNavigation.Instance.PushAsync(new ListaEnderecosView(del));
                            return;
                        }
                        // Reached only when the address call did not return Ok.
                        await DisplayAlert("Ooops", "Ocorreu uma falha ao conectar com o servidor, verifique sua rede e tente novamente", "Ok");
                    }
                    else
                    {
                        // The delivery is set as MyDelivery first, then SwitchChange(true, false)
                        // and StartDelivery act on the home page, and the stack pops to the root
                        // so that page is shown.
                        Helpers.CurrentHome.MyDelivery = del;
                        Helpers.CurrentHome.SwitchChange(true, false);
                        Helpers.CurrentHome.StartDelivery();
                        await PopToRootAsync(true);
                    }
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
    }
}
