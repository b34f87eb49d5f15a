/*
 * Backs the profile screen: shows and edits the current user, captures and uploads photos, opens
 * terms and vehicle registration, and closes popups. Init fills the fields from
 * Helpers.CurrentUser and Helpers.LocalConfig, then obtains the LocalServices instance. AbrirTela
 * writes changes through to the local SQLite config row.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using DaldeVel.Models;
using FFImageLoading.Forms;
using System.Windows.Input;
using DaldeVel.Services;
using DaldeVel.Controls;
using Rg.Plugins.Popup.Services;
using DaldeVel.Views;

namespace DaldeVel.ViewModels
{
    public class PerfilViewModel : BaseViewModel
    {
        #region Props
        LocalServices local;
        public bool AbrirTela
        {
            get => abrirTela;
            set
            {
                // A save happens only when the value really changes the stored config; setting the
                // same value just updates the property.
                if (Helpers.LocalConfig.AbrirTela != value)
                {
                    Helpers.LocalConfig.AbrirTela = value;
                    // The returned task is not awaited, so the setter finishes before the row is
                    // written.
                    local.SaveConfigAsync(); //Bibliotecas de banco de dados SQLite;
                }

                SetProperty(ref abrirTela, value);
            }
        }
        public string ImgUrl { get; set; }
        public CachedImage AxmlImg { get; set; }
        public FileResult Img { get; set; }
        public string Titulo
        {
            get => titulo;
            set
            {
                SetProperty(ref titulo, value);
            }
        }
        public User U
        {
            get => u;
            set
            {
                SetProperty(ref u, value);
            }
        }

        #endregion

        /// <summary>
        /// Only keeps a reference to the image control, so a later profile upload can change its
        /// Source.
        /// </summary>
        public void SetImg(ref CachedImage image)
        {
            AxmlImg = image;
        }


        //Captura e altera a imagem

        public ICommand AlterarImgCommand => new Command<object>(async (e) =>
        {
            //Obtém o campo de img informado
            string tipo = e as string;

            try
            {
                
                // Carregando is cleared here and again in finally; the command never sets it to
                // true.
                if (!Camera.CameraSupported)
                {
                    Carregando = false;
                    await DisplayAlert("Sem Camera!", "Não foi possível acessar a sua camera", "OK");
                    return;
                }

                FileResult img;
                //Inicia o processo de captura da imagem
                if (tipo == "profile")
                {
                   img = await Camera.TakePhotoAsync(0.6f, 1000, 60);
                }
                else
                {
                    img = await Camera.TakePhotoAsync(1f, 1080, 100);
                }

                if (img == null)
                {
                    await DisplayAlert("Ooops!", "Error ao obter o arquivo, tente novamente", "OK");
                    return;
                }

                Img = img;

                // The photo is read as a stream and sent with its type; a false result ends with
                // no alert at all.
                var resultado = await WebServices.PostUpImg(await Img.OpenReadAsync(), tipo);

                if (resultado)
                {
                    // Only a profile upload refreshes the on-screen image and the user's Url_img;
                    // other types just show the success alert.
                    if (tipo == "profile")
                    {
                        AxmlImg.Source = ImageSource.FromFile(Img.FullPath);
                        // The name is built from the user ID, e.g. ID 42 gives "p-42.jpg".
                        Helpers.CurrentUser.Url_img = $"p-{Helpers.CurrentUser.ID}.jpg"; 
                    }

                    await DisplayAlert("Zeta", "Imagem alterada com sucesso", "Ok");
                    return;
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Zeta", "Erro ao atualizar sua imagem, verifique sua rede e tente novamente", "Ok");
                Console.WriteLine(ex);
            }
            finally
            {
                //Conclui  o processo
                Carregando = false;
            }


        });

        public ICommand FecharCommand => new Command<object>(async (e) =>
        {
            //Fecha os popups ativos
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
        });

        public ICommand VeiculoCommand => new Command<object>(async (e) =>
        {
            await this.PushAsync<CadastrarVeiculoViewModel>();

        });

        public ICommand AbrirImgCommand => new Command<object>(async (e) =>
        {
            await PopupNavigation.Instance.PushAsync(new MinhaImagemView("p"));

        });

        public ICommand AbrirTermoCommand => new Command<object>((e) =>
        {
            Helpers.AbrirTermo();
        });


        public ICommand ConfirmarCommand => new Command<object>(async (e) =>
        {
            Carregando = true;

            // The result of UpUser alone picks the success or failure message.
            if (await WebServices.UpUser(U))
                await DisplayAlert("Zeta", "Cadastro atualizado com sucesso", "OK");
            else
                await DisplayAlert("Ooops", "Ocorreu uma falha ao realizar o cadastro, verifique sua rede e tente novamente.", "OK");


            Carregando = false;


        });


        #region  Campos Login
        bool abrirTela;

        string titulo;
        User u;
        #endregion

        public PerfilViewModel()
        {
            Init();
        }

        /// <summary>
        /// The order matters: U and ImgUrl read Helpers.CurrentUser, and AbrirTela is assigned the
        /// stored value, so its setter finds no change and does not save while local is still null.
        /// Awaiting LocalServices.Instance last creates the config table on first use.
        /// </summary>
        async void Init()
        {
            U = Helpers.CurrentUser;
            // Joins App.UrlBase, App.Painel, the docs folder and the user's Url_img, e.g. Url_img
            // "p-42.jpg" ends the address with "assets/img/docs/p-42.jpg".
            ImgUrl = App.UrlBase + App.Painel + "assets/img/docs/" + Helpers.CurrentUser.Url_img;
            Titulo = "Confira suas informasções " + U.Pf_nome;
            AbrirTela = Helpers.LocalConfig.AbrirTela;

            local = await LocalServices.Instance;
        }

    }
}
