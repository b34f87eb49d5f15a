/*
 * Drives the vehicle screen, either for a new vehicle or for one passed in. ShotCommand puts a
 * camera photo in Doc. FinalizarCommand checks the type and the photo, sets the owner from the
 * current user, uploads both and on success may make the vehicle current before popping the page.
 * PrincipalCommand makes V current at once. Carregando keeps the camera and upload commands from
 * overlapping. UpVeiculo updates the session, the local config and the home title, then saves the
 * config.
 */
using System;
using Xamarin.Forms;

using System.Windows.Input;
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.Views;
using Xamarin.Essentials;

namespace DaldeVel.ViewModels
{
    public class CadastrarVeiculoViewModel : BaseViewModel
    {
        public FileResult Doc { get; set; }
        public Veiculo V { get; set; }
        public CadastrarVeiculoViewModel()
        {
            V = new Veiculo();
            // Ativar is true only when an existing vehicle is passed in.
            Ativar = false;
            // Cleared because the base class starts it as true and the commands refuse to run
            // while it is set.
            Carregando = false;
        }

        public CadastrarVeiculoViewModel(Veiculo veiculo)
        {
            V = veiculo;
            Ativar = true;
            Carregando = false;
        }

        bool ativar;
        public bool Ativar
        {
            get => ativar;
            set => SetProperty(ref ativar, value);
        }


        public ICommand ShotCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // A second tap while busy shows a wait alert instead of starting again.
                    if (!Carregando)
                    {
                        Carregando = true;

                        try
                        {
                            if (!Camera.CameraSupported)
                            {
                                await DisplayAlert("Sem Camera!", "Não foi possível acessar a sua camera", "OK");
                                // Returning inside try still runs finally, so Carregando is reset
                                // on every exit.
                                return;
                            }

                            var result = await Camera.TakePhotoAsync(0.6f, 1080, 75);

                            if (result == null)
                            {
                                await DisplayAlert("Ooops!", "Error ao obter o arquivo, tente novamente", "OK");
                                return;
                            }

                            Doc = result;
                        }
                        finally
                        {
                            Carregando = false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("GALNEVEX Delivery", "Aguarde a função função anterior encerrar", "Ok");
                    }
                });
            }
        }


        public ICommand FinalizarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (!Carregando)
                    {
                        // Tipo 0 means no type was chosen. Answering yes sets 1, the type the
                        // prompt names as a motorcycle.
                        if (V.Tipo == 0)
                        {
                            if (await DisplayAlert("Ooops",
                                    "Você esqueceu de selecionar o tipo de veículo.\nEste veículo é uma moto?", "Sim",
                                    "Não"))
                            {
                                V.Tipo = 1;
                            }
                            else
                            {
                                return;
                            }
                        }

                        // Checked before Carregando is set, so these early returns need no reset.
                        if (Doc == null)
                        {
                            await DisplayAlert("Ooops", "Você precisa enviar a foto do documento do veículo", "Ok");
                            return;
                        }

                        Carregando = true;

                        try
                        {
                            // CurrentUser must be set here; Doc holds the photo from ShotCommand.
                            V.Id_usuario = Services.Helpers.CurrentUser.ID;

                            // The photo is opened as a stream and sent with V; a null result
                            // counts as failure.
                            var car = await WebServices.RegisterVehicle(V, await Doc.OpenReadAsync());

                            if (car != null)
                            {
                                // A first vehicle becomes current without asking; otherwise the
                                // user chooses.
                                if (Services.Helpers.CurrentVehicle == null)
                                {
                                    UpVeiculo(car);
                                }
                                else
                                {
                                    if (await DisplayAlert("Tudo pronto!",
                                        "Deseja tornar " + car.Modelo + " como veículo principal?", "Sim", "Não"))
                                    {
                                        UpVeiculo(car);
                                    }
                                }

                                // Leaves the page only on success, so a failed upload can be
                                // retried from the same screen.
                                await PopAsync(true);
                            }
                            else
                                await DisplayAlert("Ooops", "Falha ao cadastrar veículo, tente novamente", "Ok");
                        }
                        finally
                        {
                            Carregando = false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("GALNEVEX Delivery", "Aguarde a função função anterior encerrar", "Ok");
                    }
                });
            }
        }

        public ICommand PrincipalCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Not guarded by Carregando; it makes V current as it is, without uploading.
                    UpVeiculo(V);
                    await DisplayAlert("Tudo pronto", "O veículo " + V.Modelo + " está definido como seu atual veículo", "Ok");
                });
            }
        }

        public async void UpVeiculo(Veiculo car)
        {
            Services.Helpers.CurrentVehicle = car;
            Services.Helpers.LocalConfig.IDVeiculoAtivo = car.Id;

            // The ternary is evaluated before the concatenation. With Ready false and Modelo "X",
            // the title is "Inativo - X"; with Ready true, it is just "Ativo". CurrentHome must be
            // set.
            Services.Helpers.CurrentHome.Titulo = Services.Helpers.CurrentHome.Ready ? "Ativo" : "Inativo - " + car.Modelo;

            // The method is async void, so callers continue before the save completes.
            await (await LocalServices.Instance).SaveConfigAsync();
        }
    }
}
