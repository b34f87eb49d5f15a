/*
 * Shows the current user's picture in a popup and lets them replace it with a camera photo. The
 * view passes its image control to the view model, which builds the picture URL from the type
 * code. On a successful upload, the view model puts the new photo in that control and records the
 * user's new image name. The close command removes every open popup.
 */
using FFImageLoading.Forms;
using DaldeVel.Controls;
using DaldeVel.Services;
using static DaldeVel.Services.Helpers;
using DaldeVel.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinhaImagemView : PopupPage
    {
        public MinhaImagemView(string TipoImg)
        {
            InitializeComponent();

            // The view model copies Img only once, here, so this must run after
            // InitializeComponent has set up the page.
            BindingContext = new MinhaImagemViewModel(ref Img, TipoImg);
        }
    }

    public class MinhaImagemViewModel : BaseViewModel 
    {
        public string ImgUrl { get; set; }
        public CachedImage AxmlImg { get; set; }
        public FileResult Img { get; set; }

        public MinhaImagemViewModel(ref CachedImage Img, string Tipo, object Aux = null)
        {
            // For any code other than "p" or "doc", ImgUrl stays null.
            switch (Tipo)
            {
                case "p": ImgUrl = App.UrlBase + App.Painel + "assets/img/docs/" + CurrentUser.Url_img; break;
                case "doc": ImgUrl = ""; break;
            }

            AxmlImg = Img;
            
        }

        public System.Windows.Input.ICommand AlterarImgCommand => new Command(async (e) => {

            try
            {
                if (!Camera.CameraSupported)
                {
                    await DisplayAlert("Sem Camera!", "Não foi possível acessar a sua camera", "OK");
                    return;
                }

                FileResult CameraImg = await Camera.TakePhotoAsync(0.6f, 1000, 60);

                if (CameraImg == null)
                {
                    await DisplayAlert("Ooops!", "Error ao obter o arquivo, tente novamente", "OK");
                    return;
                }

                // Img is set before the upload, so it keeps the photo even when the upload fails.
                Img = CameraImg;

                // A false result skips the success branch and falls through to the error alert
                // below, as does any caught exception.
                if (await WebServices.PostUpImg(await CameraImg.OpenReadAsync(), "profile"))
                {
                    AxmlImg.Source = ImageSource.FromFile(CameraImg.FullPath);
                    // A user with ID 42 gets the name "p-42.jpg".
                    CurrentUser.Url_img = string.Format("p-{0}.jpg", CurrentUser.ID);
                    await DisplayAlert("GALNEVEX", "Imagem alterada com sucesso", "Ok");
                    return;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            await DisplayAlert("GALNEVEX", "Erro ao atualizar sua imagem, verifique sua rede e tente novamente", "Ok");

        });

        public System.Windows.Input.ICommand FecharCommand => new Command((async (e) =>
        {
            // PopAllAsync closes every open popup, not just this one.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
            }
        }));

    }
}
