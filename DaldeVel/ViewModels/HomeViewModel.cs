/*
 * Drives the courier's home screen. A toggle starts a polling loop that fetches delivery offers
 * near the device, an accepted offer becomes MyDelivery, and the courier then works through it
 * point by point while each change is posted to the server and the map is reframed. Route progress
 * lives in one integer, StepProgress, read as point × 100 plus a sub-step, and SetStatus turns it
 * into the status labels. Every status change goes through SetStatusWeb, which runs CheckStatus
 * first and refuses to work while Carregando is set. Failures and finished routes mostly end in
 * ProximaEntrega or ReturnDelivery, which clear the delivery and, when the switch stays on,
 * restart Buscar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.Services;
using static DaldeVel.Services.Helpers;
using DaldeVel.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace DaldeVel.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {

        private enum AcaoStatus
        {
            Aguardar,
            IrPara,
            Concluir,
            Retornar,
            Cancelar
        }
        /// <summary>
        /// Result kinds for SetStatus(Status, string). While Ready, each value picks the status
        /// image with the same lowercase name; when not Ready the image is always "empty".
        /// </summary>
        private enum Status
        {
            Error,
            Empty,
            Ok
        }
        /// <summary>
        /// Outcomes of SetStatusWeb. Sucesso, Vazio and Erro come from the server reply. Distante
        /// means the proximity check stopped the change, either because there was no location fix
        /// or because the courier declined to continue while far away. Carregando covers both a
        /// busy flag and a failed CheckStatus. Cancelado means an empty or cancelled verification
        /// code.
        /// </summary>
        private enum RetrunStatus
        {
            Sucesso,
            Erro,
            Distante,
            Carregando,
            Vazio,
            Cancelado
        }

        private readonly IAudio audio;
        private readonly IGps gps;
        /// <summary>
        /// Last position taken by the polling loop or by StartDelivery; CancelDelivery sends it
        /// with the refusal.
        /// </summary>
        public Location Posicao { get; set; }
        /// <summary>
        /// Static, so the map given to the ref constructor is shared with every instance, including
        /// ones built by the parameterless constructor, which never sets it.
        /// </summary>
        public static CustomMap Mapa;
        private static void SetMap(ref CustomMap mapa) => Mapa = mapa;
        private string titulo;
        public string Titulo
        {
            get => titulo;
            set => SetProperty(ref titulo, value);
        }
        private bool switchEnable = true;
        public bool SwitchEnable
        {
            get => switchEnable;
            set => SetProperty(ref switchEnable, value);
        }
        private TimeSpan cronometro;
        public TimeSpan Cronometro
        {
            get => cronometro;
            set => SetProperty(ref cronometro, value);
        }
        private string statusImg;
        public string StatusImg
        {
            // The field holds a bare name and the getter appends ".png". SetStatus(Status) stores
            // "ok", "error" or "empty", so bindings receive "ok.png" and so on.
            get => statusImg + ".png";
            set => SetProperty(ref statusImg, value);
        }
        private string statusMsg;
        public string StatusMsg
        {
            get => statusMsg;
            set => SetProperty(ref statusMsg, value);
        }
        /// <summary>
        /// Layout grid of the page. ShowDelivery resizes its rows 1 and 2, and SwitchChange looks
        /// for the switch among its children, so it must be assigned before either runs.
        /// </summary>
        public Grid Grid { get; set; }

        private string firstAddress;
        public string FirstAddress
        {
            get => firstAddress;
            set => SetProperty(ref firstAddress, value);
        }
        private TimeSpan deliveryTime;
        public TimeSpan DeliveryTime
        {
            get => deliveryTime;
            set => SetProperty(ref deliveryTime, value);
        }
        private DeliveryHome myDelivery;
        public DeliveryHome MyDelivery
        {
            get => myDelivery;
            set => SetProperty(ref myDelivery, value);
        }
        /// <summary>
        /// An ID of 0 counts as no delivery. The code clears the current delivery by assigning a
        /// fresh DeliveryHome, as in ReturnDelivery and the Ready setter.
        /// </summary>
        public bool HasDelivery => MyDelivery?.ID != 0;
        
        private ObservableCollection<DeliveryHome> deliveries;
        public ObservableCollection<DeliveryHome> Deliveries
        {
            get => deliveries;
            set => SetProperty(ref deliveries, value);
        }
        private bool mostrarEntregas;
        public bool MostrarEntregas
        {
            get => mostrarEntregas;
            set => SetProperty(ref mostrarEntregas, value);
        }
        private bool carregandoLista;
        /// <summary>
        /// True while MostrarEntregasCommand is fetching; the finally block resets it on every
        /// exit, including the early return after a changed delivery.
        /// </summary>
        public bool CLista
        {
            get => carregandoLista;
            set => SetProperty(ref carregandoLista, value);
        }
        /// <summary>
        /// Ignored while Carregando is set. Opening the list while Ready re-reads the courier's
        /// open deliveries. If the current delivery is no longer among them, the fetched list
        /// replaces the old one and ProximaEntrega moves on. Otherwise the current entry is flagged
        /// Ativa before the list is replaced, so it stays marked.
        /// </summary>
        public ICommand MostrarEntregasCommand => new Command(async e => 
        {
            if (Carregando) return;
            try
            {
                if (!Ready) MostrarEntregas = false;
                MostrarEntregas = !MostrarEntregas;

                if (MostrarEntregas && Ready)
                {
                    CLista = true;
                    var status = await WebServices.GetMyDelivery();
                    if (status.RequestStatus == Request.Status.Ok && status.Dados != null)
                    {
                        var atual = status.Dados.Find(d => d.ID == MyDelivery.ID);
                        if (atual == null)
                        {
                            await DisplayAlert("Sua entrega foi modificada, Iniciando sua próxima entrega");
                            Deliveries = new ObservableCollection<DeliveryHome>(status.Dados);
                            ProximaEntrega();
                            return;
                        }
                        atual.Ativa = true;
                        Deliveries = new ObservableCollection<DeliveryHome>(status.Dados);
                    }
                }
            }
            finally
            {
                CLista = false;
            }
        });
        /// <summary>
        /// Tapping a row routes its bound DeliveryHome to DeliverySelect.
        /// </summary>
        public ICommand DeliverySelectCommand => new Command<DeliveryHome>(i => DeliverySelect(i));


        /// <summary>
        /// Switches the active delivery. Reselecting the current ID does nothing. Otherwise the
        /// list closes, the matching object from Deliveries becomes MyDelivery, the map frames the
        /// courier plus every address, and the labels are rebuilt from its Progresso. A null or
        /// unknown selection throws inside the try, through the member access or First, and is only
        /// written to the console.
        /// </summary>
        public void DeliverySelect(DeliveryHome selected, bool change = true)
        {
            try
            {
                if (selected?.ID == MyDelivery.ID) return;
                MostrarEntregas = false;
                // Taking the instance from Deliveries keeps MyDelivery the same object as the list
                // item, so later writes to MyDelivery.Progresso are seen through the list as well.
                var delivery = Deliveries.First(d => d.ID == selected.ID);
                delivery.Ativa = true;
                MyDelivery = delivery;
                FocoUserAdresse(MyDelivery.Addresses);
                SetStatus(delivery);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private int stepProgress;
        /// <summary>
        /// Route progress encoded as point × 100 plus a sub-step. 200 means waiting at point 2, 250
        /// means travelling from point 2 to point 3, and -40 means travelling to point 0 before
        /// reaching it. C# division truncates toward zero, so -40 splits into step 0 and sub-step
        /// -40.
        /// </summary>
        public int StepProgress
        {
            get => stepProgress;
            set => SetProperty(ref stepProgress, value);
        }

        private string statusText = "";
        public string StatusText
        {
            get => statusText;
            set => SetProperty(ref statusText, value);
        }
        private string statusTextMsg = "";
        public string StatusTextMsg
        {
            get => statusTextMsg;
            set => SetProperty(ref statusTextMsg, value);
        }
        private string statusTextBtn = "";
        public string StatusTextBtn
        {
            get => statusTextBtn;
            set => SetProperty(ref statusTextBtn, value);
        }
        private int currentAddress;
        /// <summary>
        /// Index of the point last shown through StepCommand; changing it does not touch
        /// StepProgress.
        /// </summary>
        public int CurrentAddress
        {
            get => currentAddress;
            set => SetProperty(ref currentAddress, value);
        }
        /// <summary>
        /// Focuses the map on one point at 250 m. On return routes an index equal to
        /// GetAddressCount wraps to point 0, so with three addresses index 3 shows point 0.
        /// </summary>
        public ICommand StepCommand => new Command<int>(e =>
        {
            int address = e;
            if (MyDelivery.Retorno && MyDelivery.GetAddressCount == e)
            {
                address = 0;
            }
            FocoAdresse(address);
            CurrentAddress = address;
        });
        /// <summary>
        /// Advances, rewinds or cancels the route. StepProgress is split into step and addressStep
        /// once at the top. The server is updated through SetStatusWeb before the local value
        /// moves, so a failed call leaves StepProgress as it was. Outcomes that have no case, such
        /// as Distante or Cancelado, fall through to the refresh at the end.
        /// </summary>
        public ICommand SetStatusCommand => new Command<string>(async e =>
        {
            int step = StepProgress / 100;
            int addressStep = StepProgress % 100;
            if (e == "next")
            {
                // With 3 addresses, step 2 (StepProgress 200) takes this branch: it sends status 3
                // with progress 201, and the proximity check is on.
                if (step == MyDelivery.GetAddressCount - 1) //Concluir A ultima entrega
                {
                    // The return after the switch skips the Progresso copy and the label refresh
                    // at the end, since a successful completion has already moved on through
                    // ProximaEntrega.
                    switch (await SetStatusWeb(step, 3, step * 100 + 1, true))
                    {
                        case RetrunStatus.Sucesso:
                            await DisplayAlert($"Entrega concluida com sucesso");
                            ProximaEntrega();
                            break;
                        case RetrunStatus.Erro:
                            await DisplayAlert("Não foi possível concluir a solicitação, verifique sua conexão e tente novamente");
                            break;
                        case RetrunStatus.Carregando:
                            DependencyService.Get<IMessage>().ToaskMessage("Aguarde a ação ser concluida");
                            break;
                        case RetrunStatus.Vazio:
                            await DisplayAlert("Código inválido, verifique e tente novamente");
                            break;
                    }
                    return;
                }
                else if (addressStep == 0) //Quando estiver no destino 
                {
                    // Leaving a point sends status 6 with progress raised by 50 and no proximity
                    // check, e.g. 100 → 150. On success the map frames the point just left and the
                    // next one.
                    switch (await SetStatusWeb(step, 6, StepProgress + 50, false))
                    {
                        case RetrunStatus.Sucesso:
                            StepProgress += 50;
                            FocoAdresse(step, step + 1);
                            break;
                        case RetrunStatus.Erro:
                            await DisplayAlert($"Não foi possível concluir a solicitação, verifique sua conexão e tente novamente");
                            break;
                        case RetrunStatus.Carregando:
                            DependencyService.Get<IMessage>().ToaskMessage("Aguarde a ação ser concluida");
                            break;
                    }
                }
                else
                {
                    // From -40 the step is forced to -1, so the increment lands on 0 and arrival
                    // at point 0 is sent as progress 0. From 150, step 1 becomes 2 and 200 is
                    // sent. Arrivals use the proximity check.
                    if (StepProgress < 0) step = -1;
                    step++;
                    switch (await SetStatusWeb(step, 2, step * 100, true))
                    {
                        case RetrunStatus.Sucesso:
                             StepProgress = step * 100;
                            FocoAdresse(step);
                            break;
                        case RetrunStatus.Erro:
                            await DisplayAlert($"Não foi possível concluir a solicitação, verifique sua conexão e tente novamente");
                            break;
                        case RetrunStatus.Carregando:
                            DependencyService.Get<IMessage>().ToaskMessage("Aguarde a ação ser concluida");
                            break;
                    }
                }
            }
            else if (e == "back")
            {
                // At 0 (waiting at point 0) or before it (-40, on the way to point 0) there is no
                // earlier state, so "back" does nothing.
                if (step == 0 && addressStep <= 0)
                    return;
                // Rewinds from waiting at a point to travelling toward it, e.g. 200 → 150, with
                // status 6 and the proximity check on. The map then frames the previous point and
                // this one.
                if (addressStep == 0) //Quando estiver no destino 
                {
                    switch (await SetStatusWeb(step, 6, StepProgress - 50, true))
                    {
                        case RetrunStatus.Sucesso:
                            StepProgress -= 50;
                            FocoAdresse(step - 1, step);
                            break;
                        case RetrunStatus.Erro:
                            await DisplayAlert($"Não foi possível concluir a solicitação, verifique sua conexão e tente novamente");
                            break;
                        case RetrunStatus.Carregando:
                            DependencyService.Get<IMessage>().ToaskMessage("Aguarde a ação ser concluida");
                            break;
                    }
                }
                else
                {
                    // Rewinds from travelling back to waiting at the point just left, e.g. 150 →
                    // 100, with status 2 and no proximity check.
                    switch (await SetStatusWeb(step, 2, step * 100, false))
                    {
                        case RetrunStatus.Sucesso:
                            StepProgress = step * 100;
                            FocoAdresse(step);
                            break;
                        case RetrunStatus.Erro:
                            await DisplayAlert($"Não foi possível concluir a solicitação, verifique sua conexão e tente novamente");
                            break;
                        case RetrunStatus.Carregando:
                            DependencyService.Get<IMessage>().ToaskMessage("Aguarde a ação ser concluida");
                            break;
                    }
                }
            }
            else if (e == "cancel")
            {
                // Once progress is above 0 the cancel is refused and only a call to the central is
                // offered. At 0 or -40, after the fee dialog is confirmed, status 5 is sent with
                // progress -40.
                if (StepProgress > 0) //Cancelar pois o entregador pegou o pedido
                {
                        
                    if(await DisplayAlert("ATENÇÃO", "Não é possível realizar o cancelamento, entre em contato com a central para saber como proceder\n(11) 90000-0000", "Ligar para central", "Voltar"))
                        PhoneDialer.Open("(11) 90000 - 0000");
                }
                else //Entregador não te o pedido
                {
                    if (!await DisplayAlert("ATENÇÃO", $"Tem certeza que deseja cancelar esta entrega?\nSerá cobrado um valor de R$ {Helpers.Config.Taxa} pelo cancelamento", "Sim", "Não"))
                        return;

                    // On success ReturnDelivery clears the delivery and restarts searching; the
                    // return skips refreshing the cleared delivery below.
                    switch (await SetStatusWeb(step, 5, -40))
                    {
                        case RetrunStatus.Sucesso:
                            ReturnDelivery();
                            return;
                        case RetrunStatus.Erro:
                            await DisplayAlert($"Não foi possível concluir a solicitação, verifique sua conexão e tente novamente");
                            break;
                        case RetrunStatus.Carregando:
                            DependencyService.Get<IMessage>().ToaskMessage("Aguarde a ação ser concluida");
                            break;
                    }
                }
            }
            else
            {
                // Any parameter other than "next", "back" or "cancel" only shows an error.
                await DisplayAlert("Não foi possível concluir sua requisição, verifique as informações e tente novamente");
                return;
            }
            // Copies the current, possibly unchanged, progress back into the delivery and rebuilds
            // the labels, so failed or declined actions also redraw from the current value.
            MyDelivery.Progresso = StepProgress;
            SetStatus(MyDelivery);
        });
        /// <summary>
        /// Runs as async void, so callers such as CheckStatus go on before it finishes. When
        /// entries remain, Deliveries[0] is selected through DeliverySelect, which also frames the
        /// map and rebuilds the labels.
        /// </summary>
        private async void ProximaEntrega()
        {
            // This removes the finished delivery from the local list before choosing the next one.
            // When the list becomes empty, the map re-centres on the last known location (700 m
            // radius), if there is one, and searching restarts.
            var old = Deliveries.FirstOrDefault(d => MyDelivery.ID == d.ID);
            if (old != null)
                Deliveries.Remove(old);

            if (Deliveries.Count == 0)
            {
                MyDelivery = new DeliveryHome();
                var last = await Geolocation.GetLastKnownLocationAsync();
                if (last != null)
                    Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(last.Latitude, last.Longitude), Distance.FromMeters(700)));
                ReturnDelivery();
                return;
            }
            DeliverySelect(Deliveries[0], false);
        }
        /// <summary>
        /// Rebuilds the three status labels from a delivery's Progresso, with a stored -100 shown
        /// as -40. With sub-step 0 the button offers leaving for the next point, or completing on
        /// the last point. Otherwise a positive sub-step raises the step, so 150 reads as heading
        /// to point 2, while -40 stays on point 0. The point count and point text come from
        /// MyDelivery, not from the argument.
        /// </summary>
        private void SetStatus(DeliveryHome delivery)
        {
            StepProgress = delivery.Progresso == -100 ? -40 : delivery.Progresso;
            var step = StepProgress / 100;
            var addressStep = StepProgress % 100;
            if (addressStep == 0)
            {
                StatusTextMsg = "Aguardando: ";
                if (step < MyDelivery.GetAddressCount - 1)
                    StatusTextBtn = $"Vou para Ponto {step + 1}";
                else
                    StatusTextBtn = "Concluir entrega ";
            }
            else
            {
                StatusTextMsg = "Destino: ";
                if (addressStep > 0) step++;
                StatusTextBtn = $"Aguardo no Ponto {step}";
            }

            StatusText = $"Ponto {step}: {MyDelivery.GetAddressInfo(step)}";

        }

        /// <summary>
        /// Confirms the delivery is still this courier's and still open before any status change.
        /// With no delivery it resets through ReturnDelivery. A request error returns false and
        /// changes nothing. A different courier ID, Situacao 3 or any Situacao above 3 moves on
        /// through ProximaEntrega. An Ok reply with no data counts as passing.
        /// </summary>
        private async Task<bool> CheckStatus()
        {
            if (!HasDelivery)
            {
                await DisplayAlert("I9 Delivery", "Você está sem entrega, será redirecionado para a tela inicial para buscar novas", "Ok");
                ReturnDelivery();
                return false;
            }
            var atual = await WebServices.GetDeliveryHomeAsync(MyDelivery.ID);
            if (atual.RequestStatus == Request.Status.Error)
            {
                await DisplayAlert("Oooops", "Verifique sua conexão e tente novamente", "Ok");
                return false;
            }
            if (atual.Dados != null)
            {
                var dados = atual.Dados;
                if (dados.Id_entregador != CurrentUser.ID)
                {
                    await DisplayAlert("O entregador foi modificado", Deliveries.Count == 0 ? "Você será redirecionado para a tela inicial para buscar outras entregas" : "Você seguirá com sua(s) outra(s) entrega(s)", "Ok");
                    ProximaEntrega();
                    return false;
                }
                if (dados.Situacao == 3)
                {
                    await DisplayAlert("Essa rota foi finalizada", "Você será redirecionado para a tela inicial", "Ok");
                    ProximaEntrega();
                    return false;
                }
                if (dados.Situacao > 3)
                {
                    await DisplayAlert("A rota foi encerrada", "Você será redirecionado para a tela inicial", "Ok");
                    ProximaEntrega();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// ponto is the point index, status is the status code sent to the server, and prog is the
        /// new progress value. check enables the DistanciaMax proximity test, and the courier can
        /// override it with a confirmation dialog.
        /// </summary>
        private async Task<RetrunStatus> SetStatusWeb(int ponto, int status, int prog, bool check = false)
        {

            RetrunStatus result;
            // CheckStatus runs before the busy test, so its request goes out even while another
            // action is in progress. A false from either test lands in the Carregando branch with
            // the same toast.
            if (await CheckStatus() && !Carregando)
            {
                try
                {
                    // Raised before the location lookup, the dialogs and the request, and cleared
                    // in the finally even on the Cancelado return or an exception, so later
                    // callers see the action as busy meanwhile.
                    Carregando = true;
                    int DistanciaMax = Helpers.Config.DistanciaMax;
                    var pos = await GetLocation();
                    string alerta = "";
                    // Without check, the status is accepted at once. With check and no location
                    // fix, prosseguir stays false and the result is Distante.
                    bool prosseguir = !check;
                    double dist = 0;
                    if (check && pos.Item1)
                    {
                        // Distance in metres from the device to the target point, compared with
                        // Config.DistanciaMax (500 when Init could not read the remote config). At
                        // 730 m against 500, the alert text becomes "Entregador a 730m do
                        // ponto..." and the courier is asked whether to continue; that text is
                        // sent with the status.
                        dist = DistPontos(MyDelivery.GetAddress(ponto).Latitude, MyDelivery.GetAddress(ponto).Longitude, pos.Item2.Latitude, pos.Item2.Longitude, DistType.Metro);
                        prosseguir = dist <= DistanciaMax;
                        if (!prosseguir)
                        {
                            alerta = $"Entregador a {Math.Round(dist, 0)}m do ponto (Aguardando Atendimento)";
                            prosseguir = await DisplayAlert("I9", "Você não está perto do ponto, deseja mudar o status da entrega mesmo assim?", "Sim", "Não");
                        }
                    }

                    string code = "";
                    if (prosseguir)
                    {
                        
                        // A confirmation code is asked for only on return routes when completing
                        // (status == 3). An empty or cancelled prompt aborts with Cancelado, and
                        // nothing is sent.
                        if (MyDelivery.Retorno && status == 3)
                        {
                            if (MyDelivery.Retorno)
                                code = await DisplayPromptAsync("Código de verificação", $"Converse com o lojista e peça o código de confirmação da rota ID: {MyDelivery.ID}",
                                "Confirmar", "Voltar", "A1B2C", 6, Keyboard.Text);
                            if (String.IsNullOrEmpty(code)) return RetrunStatus.Cancelado;
                        }
                        int checkStatus = await WebServices.SetStatusAsync(status, pos.Item2, prog, $"{ponto}", alerta, code);
                        
                        // A reply of 1 is success, -1 is reported as Vazio, which the completion
                        // branch shows as an invalid code, and any other value is an error.
                        if (checkStatus == 1)
                            result = RetrunStatus.Sucesso;
                        else if(checkStatus == -1)
                            result = RetrunStatus.Vazio;
                        else
                            result = RetrunStatus.Erro;
                        
                    }
                    else
                    {
                        result = RetrunStatus.Distante;
                    }
                }
                finally
                {
                    Carregando = false;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToaskMessage("Aguarde ação ser concluida");
                result = RetrunStatus.Carregando;
            }

            return result;
        }

        /// <summary>
        /// Moves the map for one point or a pair. With both arguments 0 it first centres between
        /// the device and point 0, with their distance as radius, and then the markerEnd == 0
        /// branch also runs, so the final view is point 0 at 250 m. A nonzero markerEnd centres
        /// midway between the two points; points 1200 m apart give a 1200 m radius. Exceptions are
        /// only logged.
        /// </summary>
        private async void FocoAdresse(int markerStart = 0, int markerEnd = 0)
        {
            try
            {
                if (markerStart == 0 && markerEnd == 0)
                {
                    Location loc = (await GetLocation()).Item2;
                    Position pos = new Position(MyDelivery.GetAddress(0).Latitude, MyDelivery.GetAddress(0).Longitude);

                    Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Position((loc.Latitude + pos.Latitude) / 2, (loc.Longitude + pos.Longitude) / 2),
                        Distance.FromMeters(DistPontos(loc.Latitude, loc.Longitude, pos.Latitude, pos.Longitude,
                            DistType.Metro))));
                }

                if (markerEnd == 0)
                {
                    Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Position(MyDelivery.GetAddress(markerStart).Latitude,
                            MyDelivery.GetAddress(markerStart).Longitude), Distance.FromMeters(250)));
                }
                else
                {
                    Position start = new Position(MyDelivery.GetAddress(markerStart).Latitude,
                        MyDelivery.GetAddress(markerStart).Longitude);
                    Position end = new Position(MyDelivery.GetAddress(markerEnd).Latitude,
                        MyDelivery.GetAddress(markerEnd).Longitude);
                    Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Position((start.Latitude + end.Latitude) / 2, (start.Longitude + end.Longitude) / 2),
                        Distance.FromMeters(DistPontos(start.Latitude, start.Longitude, end.Latitude, end.Longitude, DistType.Metro))));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Frames the device location, when User is true, plus every address. The centre is the
        /// middle of their bounding box and the radius is 0.6 × the box diagonal in km, so a 5 km
        /// diagonal gives a 3 km radius. With User false and no addresses, Min throws and the
        /// exception is only logged.
        /// </summary>
        private async void FocoUserAdresse(List<DeliveryAddress> Address, bool User = true)
        {
            try
            {
                List<double> latitudes = new List<double>();
                List<double> longitudes = new List<double>();
                if (User)
                {
                    Location loc = (await GetLocation()).Item2;
                    latitudes.Add(loc.Latitude);
                    longitudes.Add(loc.Longitude);
                }

                Address.ForEach(a =>
                {
                    latitudes.Add(a.Latitude);
                    longitudes.Add(a.Longitude);
                });

                double latMin = latitudes.Min();
                double latMax = latitudes.Max();
                double longMin = longitudes.Min();
                double longMax = longitudes.Max();
                double latAverage = (latMin + latMax) / 2;
                double longAverage = (longMin + longMax) / 2;
                double dist = DistPontos(latMin, longMin, latMax, longMax, DistType.Km);
                Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(latAverage, longAverage), Distance.FromKilometers(dist * 0.6)));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Centres on the given location, or on the device location when none is passed, at 800 m
        /// by default, and turns on the user marker.
        /// </summary>
        private async void MoveMap(Location location = null, int zoom = 800)
        {
            location ??= (await GetLocation()).Item2;

            try
            {
                Mapa.IsShowingUser = true;
                Mapa.MoveToRegion(
                    MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude),
                        Distance.FromMeters(zoom)));
            }
            catch (Exception e)
            {
                Console.WriteLine("Olha o erro ai minha gente! " + e);
            }
        }

        private bool alerta;
        /// <summary>
        /// Setting it also drives the panel through CurrentHome.ShowDelivery(value, value). True
        /// expands the delivery panel and starts the sound-and-vibration loop; false collapses it.
        /// CurrentHome is the instance whose Init last reached its finally block.
        /// </summary>
        public bool Alerta
        {
            get => alerta;
            set
            {
                SetProperty(ref alerta, value);
                CurrentHome.ShowDelivery(value, value);
            }
        }
        private bool ready;
        public bool Ready
        {
            get => ready;
            set
            {
                // SwitchChange writes the ready field directly, so setting Ready never recurses
                // through this setter. The enabled state stays, so a start that CheckStart refused
                // leaves the switch disabled.
                SwitchChange(value, SwitchEnable);
                if (value)
                {
                    // Buscar is async void, so the setter returns while the start checks and the
                    // search loop are still running.
                    Buscar();
                }
                else
                {
                    Titulo = "Inativo";
                    MyDelivery = new DeliveryHome();
                    DependencyService.Get<IStartService>().Stop("");
                    if (Helpers.GetVehicleName() != "")
                        Titulo += " - " + Helpers.CurrentVehicle?.Modelo;
                    Alerta = false;
                }
            }
        }

        /// <summary>
        /// Decides whether the courier may go active. Only Conta_status 1 passes: 0, 2 and 3 each
        /// get their own message and any other value a generic one, and each of these turns the
        /// switch off and disables it. A missing vehicle turns it off but leaves it enabled, and
        /// can open the vehicle pages. Location permission and then GPS are checked last. Any
        /// exception turns the switch off through ReturnDelivery(false), which does not restart
        /// searching.
        /// </summary>
        private async Task<bool> CheckStart()
        {
            try
            {
                //Conta desativada aguardando aprovação
                if (CurrentUser.Conta_status == 0)
                {
                    await DisplayAlert("I9 Delivery",
                        "Sua conta está aguardando para ser liberada, até lá você não poderá receber entregas", "Ok");
                    SwitchChange(false, false);
                    return false;
                }

                if (CurrentUser.Conta_status == 2)
                {
                    await DisplayAlert("I9 Delivery",
                        "Sua conta está desativada, ative-a para receber entregas", "Ok");
                    SwitchChange(false, false);
                    return false;
                }

                if (CurrentUser.Conta_status == 3)
                {
                    await DisplayAlert("I9 Delivery",
                        "Sua conta foi bloqueada, entre em contato com a central para saber como proceder", "Ok");
                    SwitchChange(false, false);
                    return false;
                }
                //Status da conta
                if (CurrentUser.Conta_status != 1)
                {
                    await DisplayAlert("I9 Delivery",
                        "Devido ao status da sua conta você não pode ativar o modo entregador, entre em contato com a central para saber como ativar sua conta", "Ok");
                    SwitchChange(false, false);
                    return false;
                }

                if (Helpers.CurrentVehicle == null)
                {
                    SwitchChange(false, true);
                    if (await DisplayAlert("Vamos por partes...",
                        "Você precisa cadastrar um veiculo para poder ficar ativo.\nDeseja realizar o cadastro agora?",
                        "Cadastrar Agora!", "Melhor outro momento"))
                    {
                        // The vehicle list is pushed first and registration on top, so going back
                        // from registration lands on the list.
                        await PushAsync<MeusVeiculosViewModel>();
                        await PushAsync<CadastrarVeiculoViewModel>();
                    }

                    return false;
                }

                if (!await CheckPermission()) return false;
                if (!await CheckGPS()) return false;
                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", "Ocorreu uma falha ao iniciar o modo entregador, verifique a conexão e tente novamente", "Ok");
                SetStatus(Status.Error, ex.Message);
                ReturnDelivery(false);
                return false;
            }
            
        }

        /// <summary>
        /// Returns false when an open delivery was resumed, which tells Buscar to stop, and true
        /// when there is none. With several open deliveries their IDs are listed and the first
        /// becomes current. The whole route is framed, the panel is shown without the alert loop,
        /// and the background service starts.
        /// </summary>
        private async Task<bool> CheckDelivery()
        {
            var status = await WebServices.GetMyDelivery();
            if (status.RequestStatus == Request.Status.Ok && status.Dados != null && status.Dados.Count > 0)
            {
                string ids = String.Join(", ", status.Dados.Select(d => d.ID).ToList());
                if (status.Dados.Count > 1)
                    await DisplayAlert("I9", "Você possui entrega em aberto.\nID: " + ids, "Ok");
                else
                    ToaskMessage($"Iniciando entrega: {status.Dados[0].ID}");

                status.Dados[0].Ativa = true;
                Deliveries = new ObservableCollection<DeliveryHome>(status.Dados);
                MyDelivery = status.Dados[0];
                SetStatus(status.Dados[0]);
                FocoAdresse(0, status.Dados[0].Addresses.Count - 1);
                ShowDelivery(true, false);
                DependencyService.Get<IStartService>().Start("");
                Titulo = "Ativo - " + Helpers.CurrentVehicle.Modelo;

                return false;
            }

            return true;
        }
        
        private void SetStatus(Status status, string statusDesc = "")
        {
            if (Ready)
            {
                switch (status)
                {
                    case Status.Error:
                        StatusImg = "error";
                        break;
                    case Status.Empty:
                        StatusImg = "empty";
                        break;
                    case Status.Ok:
                        StatusImg = "ok";
                        break;
                }
            }
            else
            {
                StatusImg = "empty";
            }
            
            StatusMsg = statusDesc;
        }

        /// <summary>
        /// Acts only while Ready. Setting Alerta starts the alert loop for the offer. When
        /// LocalConfig.AbrirTela is set and Helpers.IsOpen is false, App.AppLink is launched.
        /// </summary>
        public async void ShowNewDelivery(DeliveryHome delivery)
        {
            if (Ready)
            {
                MyDelivery = delivery;
                Alerta = true;

                Mapa.UseMap(CustomMap.ActionMap.Focus);
                if (Helpers.LocalConfig.AbrirTela && !Helpers.IsOpen)
                    await Launcher.TryOpenAsync(App.AppLink);
            }
        }

        /// <summary>
        /// Starts searching. It returns at once when Ready is false while a delivery is held. A
        /// refused CheckStart turns Ready off through its setter. After the push topics are
        /// registered, including one for the user's region, resuming an open delivery ends the
        /// method; otherwise it polls every App.Delay until Ready turns off or a delivery is held.
        /// </summary>
        private async void Buscar()
        {
            bool podeIniciar = false;
            if(Ready == false && HasDelivery)return;
            podeIniciar = await CheckStart();
            if (!podeIniciar)
            {
                Ready = false;
                return;
            }

            MoveMap();
            DependencyService.Get<IStartService>().Start("");
            Titulo = "Buscando";
            PushControl.TopicRegister(new string[] { "NewDelivery", $"DeliverymanR{CurrentUser.Regiao}", "ActiveDeliveryman" });
            if (!await CheckDelivery()) return;

            while (Ready && !HasDelivery && podeIniciar)
            {
                try
                {
                    var local = await GetLocation();
                    if (!local.Item1)
                    {
                        SetStatus(Status.Error, "Não foi possível obter sua localização");
                        break;
                    }
                    
                    Posicao = local.Item2;
                    // A mocked location stops the loop and switches the courier off, leaving the
                    // switch enabled.
                    if (Posicao.IsFromMockProvider)
                    {
                        await DisplayAlert("Aaaah não", 
                            "Contamos com VOCÊ no local, não é permitido simular a localização", "OK");
                        SwitchChange(false, true);
                        break;
                    }

                    Request<List<DeliveryHome>> ofertas = await WebServices.GetDeliveryAsync(Posicao.Latitude, Posicao.Longitude);
                    if (ofertas.RequestStatus == Request.Status.Ok)
                    {
                        SetStatus(Status.Ok, "Fucionando corretamente");
                        // Only the first offer is used, because the loop body returns on its first
                        // pass. An empty list falls through to the delay.
                        foreach (var d in ofertas.Dados)
                        {
                            ShowNewDelivery(d);
                            return;
                        }
                    }
                    else if (ofertas.RequestStatus == Request.Status.Empy)
                    {
                        SetStatus(Status.Ok, "Fucionando corretamente");
                    }
                    else if (ofertas.RequestStatus == Request.Status.Error)
                    {
                        SetStatus(Status.Error, $"Conexão com falha:\nGet Delivery: " + ofertas.Exception.Message);
                    }
                    
                    await Task.Delay(App.Delay);
                }
                catch (Exception e)
                {
                    SetStatus(Status.Error, $"Conexão com falhas:\nWhile: "+e.Message);
                }
            }
        }

        private int cancelTimes;
        /// <summary>
        /// The setter writes the field directly and raises a change only for CancelText, whose
        /// count shows the taps left: 0 gives "Cancelar (2)" and 1 gives "Cancelar (1)".
        /// </summary>
        public int CancelTimes
        {
            get => cancelTimes;
            set
            {
                cancelTimes = value;
                CancelText = $"Cancelar ({2 - value})";
            } 
        }

        private string cancelText = "Cancelar (2)";
        public string CancelText
        {
            get => cancelText;
            set => SetProperty(ref cancelText, value);
        }

        /// <summary>
        /// Refusing takes two taps within about two seconds. The first tap sets CancelTimes to 1
        /// and schedules a reset to 0 after 2000 ms; a second tap while it is still 1 refuses
        /// through CancelDelivery.
        /// </summary>
        public ICommand CancelCommand => new Command(e =>
        {
            if (CancelTimes == 1)
            {
                CancelTimes = 0;
                CancelDelivery();
            }
            else
            {
                CancelTimes = 1;
                DependencyService.Get<IMessage>().ToaskMessage("Toque novamente para recusar");

                Task.Delay(2000).ContinueWith(t => CancelTimes = 0);
            }

        });

        public ICommand StartCommand => new Command(async e =>
        {
            // A second slide while the first accept runs is ignored.
            if (Carregando) return;
            // Clearing Alerta first stops the sound-and-vibration loop before the claim is sent.
            Alerta = false;
            Carregando = true;
            try
            {
                await StartDelivery();
            }
            catch (Exception ex)
            {
                await DisplayAlert("I9 Delivery", "Não foi possível coletar os endereços "+ex, "Ok");
                ReturnDelivery();
            }
            finally
            {
                Carregando = false;
            }

        });

        public ICommand GanhosCommand => new Command(async e =>
        {
            await PushAsync<GanhosViewModel>();
        });
        public ICommand MapsCommand => new Command(async e =>
        {
            if (MyDelivery.Addresses.Count == 0)
                await DisplayAlert("Ooops", "Não há rota", "Ok");
            else
                await PopupNavigation.Instance.PushAsync(
                    new ListaEnderecosView(MyDelivery), true);
        });
        public ICommand ShowStatusCommand => new Command(async e =>
        {
            if (Ready)
                await DisplayAlert("Situação da conexão", StatusMsg, "OK");
        });
        public ICommand AbrirEnderecosCommand => new Command<string>(async (e) =>
        {
            try
            {
                // Fewer than two addresses counts as no route. The "Toolbar" parameter tells the
                // popup that it was opened from the toolbar.
                if (MyDelivery.Addresses.Count < 2)
                {
                    await DisplayAlert("Ooops", "Não há rota para exibir", "Ok");
                    return;
                }
                bool toolbar = e == "Toolbar";

                await PopupNavigation.Instance.PushAsync(new ListaEnderecosView(MyDelivery, toolbar), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", "Não há rota para exibir", "Ok");
                Console.WriteLine(ex.Message);
            }
        });
        /// <summary>
        /// Without a delivery, opens the chat list. With one, opens a chat with that delivery's
        /// customer, carrying the delivery ID and Situacao.
        /// </summary>
        public ICommand ChatCommand => new Command(async () =>
        {
            if (!HasDelivery)
            {
                await PushAsync<ChatListViewModel>();
            }
            else
            {
                var mensagem = new Mensagem
                {
                    Delivery_id = MyDelivery.ID,
                    NomeUser = MyDelivery.Cliente_Nome,
                    PedidoStatus = MyDelivery.Situacao,
                    For_id = MyDelivery.Id_cliente
                };
                await Application.Current.MainPage.Navigation.PushAsync(new ChatView(mensagem), true);
            }
        });
        /// <summary>
        /// With a delivery, a confirmed report sends status 7 with the current progress. Only a
        /// reply of 1 offers contact, through a messaging link with the phone dialer as fallback,
        /// and then switches off through ReturnDelivery(false). A declined dialog, like having no
        /// delivery, opens the contact popup.
        /// </summary>
        public ICommand HelpCommand => new Command(async () =>
        {
            if (!HasDelivery)
            {
                await PopupNavigation.Instance.PushAsync(new ContatoView(), true);
                return;
            }

            if (await DisplayAlert("Vamos lá", "Você teve algum problema que precisará acionar o seguro?\nSaiba que você não poderá continuar com a entrega", "Sim", "Não"))
            {
                var local = await GetLocation();
                if (await WebServices.SetStatusAsync(7, local.Item2, MyDelivery.Progresso, "", "", "") == 1)
                {
                    if (await DisplayAlert("Pronto", "A central já foi avisada!\nDeseja entrar em contato para conversar melhor sobre a situação?", "Sim", "Não"))
                    {
                        if (!await Launcher.TryOpenAsync("https://api.whatsapp.com/send?phone=+5511900000000&text=Ol%C3%A1%2C%20eu%20gostaria%20de%20mais%20informa%C3%A7%C3%B5es%20"))
                            PhoneDialer.Open("(11) 90000-0000");
                    }
                    ReturnDelivery(false);
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new ContatoView(), true);
            }
        });

        /// <summary>
        /// Leaves Deliveries and Mapa unset; if Mapa is still null when Init reaches its check,
        /// Init shows an error and stops.
        /// </summary>
        public HomeViewModel()
        {
            audio = DependencyService.Get<IAudio>();
            gps = DependencyService.Get<IGps>();
            Titulo = "I9 Delivery";
            Init();
            Carregando = false;
        }

        /// <summary>
        /// Init is started before SetMap. As an async void method it runs until its first await, on
        /// LocalServices.Instance, which comes before the Mapa check.
        /// </summary>
        public HomeViewModel(ref CustomMap map)
        {
            audio = DependencyService.Get<IAudio>();
            gps = DependencyService.Get<IGps>();
            Titulo = "I9 Delivery";
            Deliveries = new ObservableCollection<DeliveryHome>();
            Init();
            SetMap(ref map);
            Carregando = false;
        }

        /// <summary>
        /// Loads the local config, creating a default when none exists. It picks the vehicle: the
        /// stored one, or else the first of the user's, whose ID is then stored. It reads the
        /// remote config with fallback values and suggests an update and profile completion. Any
        /// exception sends the user to the login page. The finally registers this instance as
        /// CurrentHome and opens App.Link. Unless the method returned early, Ready = false then
        /// runs the inactive setup, which needs Grid to be set.
        /// </summary>
        private async void Init()
        {
            try
            {
                var db = await LocalServices.Instance;

                if (Mapa == null)
                {
                    await DisplayAlert("Oooops", "Não foi possível encontrar o mapa, recomendamos reiniciar o aplicativo", "OK");
                    return;
                }
                /*
                Config
                 */
                Helpers.LocalConfig = await db.GetConfigAsync();
                if (Helpers.LocalConfig == null)
                {
                    Helpers.LocalConfig = new ConfigLocal()
                    {
                        ID = 0,
                        AbrirTela = true,
                        IDVeiculoAtivo = 0
                        
                    };
                    await db.SaveConfigAsync();
                }
                
                Veiculo veiculo = null;
                if (Helpers.LocalConfig.IDVeiculoAtivo != 0)
                    veiculo = await WebServices.GetCar(Helpers.LocalConfig.IDVeiculoAtivo);
                else
                    veiculo = (await WebServices.GetMyVehicles())?.FirstOrDefault();

                if (veiculo != null)
                {
                    Helpers.CurrentVehicle = veiculo;
                    Titulo = "Inativo - "+veiculo.Modelo;
                    if (Helpers.LocalConfig.IDVeiculoAtivo == 0)
                    {
                        Helpers.LocalConfig.IDVeiculoAtivo = veiculo.Id;
                        await db.SaveConfigAsync();
                    }
                }
                else
                    await DisplayAlert("Lembre-se!", $"Você precisa ter um veículo ativo para iniciar o modo entregador", "Ok");

                Config config = await WebServices.GetConfig();
                if (config != null)
                {
                    Helpers.Config = config;
                    var build = App.VersaoN;

                    // VersaoN is parsed as an integer and compared with the platform's latest
                    // value; a non-numeric value throws and ends on the login page through the
                    // catch. Only Android gets a store link.
                    if (int.Parse(build) < config.VersaoUltima
                        && Device.RuntimePlatform == Device.Android)
                        if (await DisplayAlert("Aplicativo desatualizado",
                            $"Acesse a plataforma e atualize!\n",
                            "Agora", "Depois"))
                            await Launcher.TryOpenAsync(new Uri(
                                "https://play.google.com/store/apps/details?id=com.valretro.daldevel"));

                    if (int.Parse(build) < config.VersaoUltimaIOS
                        && Device.RuntimePlatform == Device.iOS)
                        if (await DisplayAlert("I9 Delivery",
                            $"Seu App não está atualizado, recomendamos atualizar.\n" +
                            $"Deseja fazer isso agora?",
                            "Sim", "Não"))
                            await DisplayAlert("Ooops", $"Aguardando o link da loja para atulizar", "Avisarei o suporte");
                }
                else
                {
                    // Fallback values used when the remote config is missing, including the 500 m
                    // proximity limit used by SetStatusWeb and the cancel fee shown by
                    // SetStatusCommand.
                    Helpers.Config = new Config()
                    {
                        DistanciaMax = 500,
                        DistTurno = 20,
                        MaxTurno = 6,
                        Taxa = 3
                    };
                }

                //preenchendo data de nascimento
                if (Helpers.CurrentUser.Nascimento < new DateTime(1920, 1, 1))
                {
                    if (await DisplayAlert("Atualize deu cadastro", "Falta sua data de nascimento, vamos atualizar agora?",
                        "Sim", "Melhor outra hora"))
                    {
                        await PushAsync<PerfilViewModel>();
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("EERER: " + e);
                await DisplayAlert("Não Foi possível encontrar seu usuário, realize o login novamente");
                Application.Current.MainPage = new NavigationPage(new LoginView());
            }
            finally
            {
                Carregando = false;
                Helpers.CurrentHome = this;
                Helpers.OpenPage(App.Link);
            }
            Ready = false;
            SetStatus(Status.Empty, "Sistema inativo");
        }

        /// <summary>
        /// Marks the view model busy, stops the alert and sends the refusal with the last polled
        /// position. ReturnDelivery in the finally clears the delivery, resets Carregando and
        /// restarts searching, even when the request throws.
        /// </summary>
        private async void CancelDelivery()
        {
            Carregando = true;
            try
            {
                Alerta = false;
                await WebServices.RefuseDelivery(myDelivery.ID, Posicao);
            }
            finally
            {
                ReturnDelivery();
            }
        }

        /// <summary>
        /// Switches Grid rows 1 and 2 between 40/0 (panel collapsed) and 0/400 (panel shown). With
        /// newDelivery, sound and vibration repeat every 4 s while Alerta holds and the delivery
        /// has addresses, and stop once row 2 is 5 or less high. On an exception the rows are
        /// collapsed and ReturnDelivery runs. The alerta field is cleared directly, because the
        /// setter would call this method again.
        /// </summary>
        private async void ShowDelivery(bool notify, bool newDelivery)
        {
            try
            {

                if (notify)
                {
                    Grid.RowDefinitions[1].Height = 0;
                    Grid.RowDefinitions[2].Height = 400;
                    if (newDelivery)
                    {
                        while (Alerta && MyDelivery.Addresses.Count > 0)
                        {
                            if (Grid.RowDefinitions[2].Height.Value <= 5) return;
                            audio.PlayAudio();
                            Vibration.Vibrate();
                            await Task.Delay(4000);
                        }
                    }
                }
                else
                {
                    Grid.RowDefinitions[1].Height = 40;
                    Grid.RowDefinitions[2].Height = 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                alerta = false;
                Grid.RowDefinitions[1].Height = 40;
                Grid.RowDefinitions[2].Height = 0;
                ReturnDelivery();
            }
        }

        /// <summary>
        /// Claims the offered delivery. Without a location fix, on an Empy reply (another courier
        /// took it) or on anything other than Ok, it resets through ReturnDelivery. On Ok the
        /// period and addresses from the reply replace those of the offer, the route is drawn and
        /// framed, and the courier may open external navigation.
        /// </summary>
        public async Task StartDelivery()
        {
            try
            {
                Alerta = false;
                var loc = await GetLocation();
                if (!loc.Item1)
                {
                    await DisplayAlert("Ooops", "Não foi possível confirmar sua localização, verifique sua configuração e tente novamente", "Ok");
                    ReturnDelivery();
                    return;
                }

                Posicao = loc.Item2;

                var deliveryMen = await WebServices.SetNewDeliveryman(MyDelivery.ID, Posicao);
                if (deliveryMen.RequestStatus == Request.Status.Empy)
                {
                    await DisplayAlert("Ooops", "Outro entregador já confirmou essa entrega primeiro", "Ok");
                    ReturnDelivery();
                    return;
                }

                if (deliveryMen.RequestStatus == Request.Status.Ok)
                {
                    MyDelivery.ID_Period = deliveryMen.Dados.ID_Period;
                    MyDelivery.Addresses = deliveryMen.Dados.Addresses;
                    Mapa.UseMap(CustomMap.ActionMap.Draw);

                    MyDelivery.Id_entregador = CurrentUser.ID;
                    SetStatus(MyDelivery);
                    FocoAdresse(0, MyDelivery.Addresses.Count - 1);
                    ShowDelivery(true, false);

                    if (await DisplayAlert("Vamos começar", "Deseja abrir agora seu navegador?", "Sim", "Não"))
                        Mapa.UseMap(CustomMap.ActionMap.Open);

                }
                else
                {
                    await DisplayAlert("Ocorreu um erro", "Verifique sua conexão e tente novamente", "Ok");
                    ReturnDelivery();
                }

            }
            catch (Exception e)
            {
                await DisplayAlert("Ocorreu um erro", $"Tente novamente. Veja mais detalhes em {e}", "Ok");
                ReturnDelivery();
            }
        }

        /// <summary>
        /// Acts on each Switch among the Grid's direct children; when there is none, neither the
        /// ready field nor SwitchEnable changes. The change notification is raised under the name
        /// "SwitchChange", not Ready. Turning off also resets the status to inactive.
        /// </summary>
        public void SwitchChange(bool IsToggled, bool IsEnabled)
        {
            foreach (var c in Grid.Children)
                if (c.GetType() == typeof(Switch))
                {
                    (c as Switch).IsToggled = IsToggled;
                    SetProperty(ref ready, IsToggled, "SwitchChange");
                    SwitchEnable = IsEnabled;
                    if (!IsToggled)
                        SetStatus(Status.Empty, "Sistema inativo");
                }
        }

        /// <summary>
        /// Common reset after failures and finished work. It clears MyDelivery, sets the switch,
        /// collapses the panel and clears Carregando; with IsToggled true it calls Buscar, so the
        /// courier goes back to searching.
        /// </summary>
        public void ReturnDelivery(bool IsToggled = true, bool Enable = true)
        {
            MyDelivery = new DeliveryHome();
            SwitchChange(IsToggled, Enable);
            ShowDelivery(false, false);
            Carregando = false;
            if (IsToggled) Buscar();
        }

        /// <summary>
        /// Only Android is checked. With GPS off it explains, calls GPSActive and returns false.
        /// Other platforms pass, and an exception returns false.
        /// </summary>
        private async Task<bool> CheckGPS()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android && !gps.GPSEnable())
                {
                    await DisplayAlert("Ooops", "Você precisa ativar seu GPS para usar o aplicativo", "Ok");
                    gps.GPSActive();
                    return false;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    return true;
                }
                
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Checks the "always" location permission. If it is not granted, the explanation dialog
        /// may request when-in-use and then always, keeping the second result. If still refused,
        /// accepting the follow-up dialog requests when-in-use once more. Only a final Granted
        /// status lets the start continue.
        /// </summary>
        private async Task<bool> CheckPermission()
        {
            var permission = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

            string AndroidMsg = "";
            
            // On Android versions above 9.0 the text asks for the all-the-time permission for
            // background use; older versions get the shorter background wording.
            if (DeviceInfo.Platform == DevicePlatform.Android)
                AndroidMsg = DeviceInfo.Version > 
                             System.Version.Parse("9.0") ? 
                    ", se preferir receber entregas com a aplicação em segundo plano, ative a permissão de localização para o tempo todo" 
                    : ", mesmo com a aplicação em segundo plano";

            if (permission != PermissionStatus.Granted)
            {
                if (await DisplayAlert("Modo Entregador", "Ao ativar o modo entregador, procuraremos as melhores entregas próximas à você.\n" +
                                                          "Sua localização será utilizada para encontrar as entregas e definir as rotas.\n" +
                                                          "Coletaremos sua localização somente em quando o modo entregador estiver ativo"+AndroidMsg+".\n" +
                                                          "Com esse recurso garantimos o funcionamento do seu seguro.." +
                                                          ".\nPodemos contar com a sua localização?", "Claro!", "Agora não"))
                {
                    permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    permission = await Permissions.RequestAsync<Permissions.LocationAlways>();
                }

                if (permission != PermissionStatus.Granted)
                {
                    if (await DisplayAlert("Aaah, que pena", "Lembre-se que o aplicativo precisa da sua localização " +
                                                             "para encontrar as entregas, enquanto isso você não poderá ativar o modo entregador.\n" +
                                                             "Deseja continuar mesmo assim?",
                        "Permitir a localização", "Sim"))
                    {
                        permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }
                }
            }

            return permission == PermissionStatus.Granted;
        }

    }
}
