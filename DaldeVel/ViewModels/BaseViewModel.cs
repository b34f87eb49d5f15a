/*
 * Base class for the app's view models. It supplies change notification through SetProperty and
 * UpProperty, and a Carregando busy flag. Its navigation helpers build a page by reflection from a
 * view-model type or a view name, create the view model with the given arguments, bind it as the
 * page's BindingContext and push it on Application.Current.MainPage's navigation. Static helpers
 * wrap alerts, prompts, sharing, accent removal, letter labels, distance between coordinates and
 * the device location. EntrarNaHome stores a new user's login, swaps MainPage to a home stack and
 * may push vehicle registration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using DaldeVel.Controls;

namespace DaldeVel.ViewModels
{
    public class BaseViewModel: INotifyPropertyChanged 
    {
        /// <summary>
        /// Units that DistPontos can return.
        /// </summary>
        public enum DistType {Metro, Km, Milhas, MilhasNauticas}

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Returns false and raises no event when the new value equals the stored one under the
        /// type's default comparer, so bindings update only on real changes.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises PropertyChanged without touching a field, for values computed elsewhere. Called
        /// with no name, the argument stays null, which bindings read as every property having
        /// changed. It always returns true.
        /// </summary>
        protected bool UpProperty(string propertyName = null)
        {
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Starts true, so a screen shows as loading until its view model sets it to false.
        /// </summary>
        bool carregando = true;
        public bool Carregando
        {
            get => carregando;
            set => SetProperty(ref carregando, value);
        }

        public async Task PushAsync<TViewModel>(params object[] args) where TViewModel : BaseViewModel
        {
            var viewModelType = typeof(TViewModel);
            string typeName = viewModelType.Name;

            // The view type comes from the view-model name by convention.
            // "CadastrarVeiculoViewModel" gives "DaldeVel.Views.CadastrarVeiculoView". The
            // name must end in "ViewModel", or Substring throws or cuts the wrong part.
            var page = Activator.CreateInstance(Type.GetType(typeof(BaseViewModel).Namespace.Split('.')[0] + ".Views." + typeName.Substring(0, typeName.Length - "ViewModel".Length) + "View")) as Page;
            // The args go to the matching constructor:
            // PushAsync<CadastrarVeiculoViewModel>(veiculo) uses the Veiculo overload, and no args
            // uses the parameterless one.
            var viewModel = Activator.CreateInstance(viewModelType, args);

            if (page != null) page.BindingContext = viewModel;
            // The page is pushed without animation.
            await Application.Current.MainPage.Navigation.PushAsync(page, false);
        }

        public async Task PushModalAsync<TViewModel>(params object[] args) where TViewModel : BaseViewModel
        {
            var viewModelType = typeof(TViewModel);
            string typeName = viewModelType.Name;

            var page = Activator.CreateInstance(Type.GetType(typeof(BaseViewModel).Namespace.Split('.')[0] + ".Views." + typeName.Substring(0, typeName.Length - "ViewModel".Length) + "View")) as Page;
            var viewModel = Activator.CreateInstance(viewModelType, args);

            if (page != null) page.BindingContext = viewModel;

            // The page is wrapped in a new NavigationPage so the modal has its own stack and bar;
            // this push is animated.
            await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(page));
        }
        

        /// <summary>
        /// Same as PushAsync but static, for callers that have no view-model instance.
        /// </summary>
        public static async Task PushStaticAsync<TViewModel>(params object[] args) where TViewModel : BaseViewModel
        {
            var viewModelType = typeof(TViewModel);
            string typeName = viewModelType.Name;

            var page = Activator.CreateInstance(Type.GetType(typeof(BaseViewModel).Namespace.Split('.')[0] + ".Views." + typeName.Substring(0, typeName.Length - "ViewModel".Length) + "View")) as Page;
            var viewModel = Activator.CreateInstance(viewModelType, args);

            if (page != null) page.BindingContext = viewModel;
            await Application.Current.MainPage.Navigation.PushAsync(page, false);
        }

        public static async Task PushStaticAsync(params object[] args)
        {
            // args[0] is a view name. "GanhosView" gives the view model
            // DaldeVel.ViewModels.GanhosViewModel and the page DaldeVel.Views.GanhosView, which is
            // the same form as the shortcut paths once App strips the prefix.
            var viewModelType = Type.GetType(typeof(BaseViewModel).Namespace.Split('.')[0] + ".ViewModels." + args[0] + "Model");
            var page = Activator.CreateInstance(Type.GetType(typeof(BaseViewModel).Namespace.Split('.')[0] + ".Views." + args[0])) as Page;

            object viewModel;

            if (args.Length > 1)
            {
                // Every argument after the name is shifted down one place and passed to the
                // view-model constructor.
                var newArgs = new object[args.Length - 1];

                for(int i = 1; i < args.Length; i++)
                    newArgs[i-1] = args[i];

                viewModel = Activator.CreateInstance(viewModelType, newArgs);
            }
            else
            {
                viewModel = Activator.CreateInstance(viewModelType);
            }

            if (page != null) page.BindingContext = viewModel;
            await Application.Current.MainPage.Navigation.PushAsync(page, false);
        }

        /// <summary>
        /// function to convert utf-8 to ASCII
        /// </summary>
        public static string UTF8_to_ISO(string value)
        {
            StringBuilder sbReturn = new StringBuilder();
            var arrayText = value.Normalize(NormalizationForm.FormD).ToCharArray();
            foreach (char letter in arrayText)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(letter) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    sbReturn.Append(letter);
            }
            return sbReturn.ToString();
        }

        public static async Task PopToRootAsync(bool animation = true)
        {
            await Application.Current.MainPage.Navigation.PopToRootAsync(animation);
        }

        public static async Task PopAsync(bool animation = true)
        {
            await Application.Current.MainPage.Navigation.PopAsync(animation);
        }

        public static async Task DisplayAlert(string title, string message, string cancel = "OK")
        {
            await Application.Current.MainPage.DisplayAlert(title, message, cancel);
        }

        public static async Task DisplayAlert(string message)
        {
            // Uses the app name as the title.
            await Application.Current.MainPage.DisplayAlert(AppInfo.Name, message, "OK");
        }

        public static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            // Returns true when the accept button is tapped.
            return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Conta criada (CriarConta ou o cadastro em etapas): guarda o login como a tela de login,
        /// oferece o cadastro do veículo e abre o HomeView.
        /// </summary>
        protected async Task EntrarNaHome(Models.User user)
        {
            Services.Helpers.CurrentUser = user;
            // Saves the email and password with the Gravar action before any prompt is shown.
            Services.Helpers.LoginDados(user.Email, user.Senha, Services.Helpers.DadosAcao.Gravar);
            if (await DisplayAlert("Quase tudo pronto", "Deseja cadastrar seu veículo agora?", "Sim", "Não"))
            {
                // MainPage is replaced first so the vehicle page is pushed onto the new home
                // stack, with HomeView beneath it. Pushing first would put it on the stack that is
                // then discarded.
                Application.Current.MainPage = new NavigationPage(new Views.HomeView());
                await PushAsync<CadastrarVeiculoViewModel>();
            }
            else
            {
                await DisplayAlert("Lembre-se!", "Sem um veículo cadastra você não poderá realizar as entregas", "Ok");
                Application.Current.MainPage = new NavigationPage(new Views.HomeView());
            }
        }

        public void ToaskMessage(string msg)
        {
            // Resolves the platform IMessage implementation through DependencyService on each
            // call.
            DependencyService.Get<IMessage>().ToaskMessage(msg);
        }

        public static async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            return await Application.Current.MainPage.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
        }

        

        /// <summary>
        /// Only shows a server-failure alert.
        /// </summary>
        public async Task Favorite()
        {
            await DisplayAlert("Error", "Falha ao se comunicar com o servidor, tente novamente mais tarde", "OK");
        }

        public static void Share(string text, string url = "")
        {
            if (string.IsNullOrEmpty(url))
                url = App.UrlBase;

            // The share request is not awaited, so the method returns before the share sheet
            // closes.
            Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest { Text = text, Uri = url });
        }

        public static string Number2String(int number, bool isCaps = true)
        {
            // Offsets from 'A' (65) or 'a' (97): 0 gives "A", and 2 with isCaps false gives "c".
            // Numbers above 25 go past the alphabet.
            return  ((char)((isCaps ? 65 : 97) + number)).ToString();
        }

        public static double DistPontos(double Lat1, double Lng1, double Lat2, double Lng2, DistType Und = DistType.Metro)
        {
            try
            {
                double theta = Lng1 - Lng2;
                // Spherical law of cosines. The result is the central angle in radians. Rounding can
                // push the cosine of a zero angle just above 1, where Acos gives NaN.
                double dist = Math.Acos(Math.Min(1, Math.Sin(DegreeToRadian(Lat1)) * Math.Sin(DegreeToRadian(Lat2)) + Math.Cos(DegreeToRadian(Lat1)) * Math.Cos(DegreeToRadian(Lat2)) * Math.Cos(DegreeToRadian(theta))));

                // Converts the angle to degrees, then 60 nautical miles per degree times 1.1515
                // gives statute miles. Two points one degree apart on a meridian give 69.09 miles,
                // about 111,190 m or 59.998 nautical miles.
                dist = RadianToDegree(dist);
                dist = dist * 60 * 1.1515;

                if (Und == DistType.Metro)
                {
                    dist = dist * 1609.344;
                }
                else if (Und == DistType.Km)
                {
                    dist = dist * 1.609344;
                }
                else if (Und == DistType.MilhasNauticas)
                {
                    dist = dist * 0.8684;
                }
                else if (Und == DistType.Milhas)
                {
                    dist = dist * 1;
                }
                else
                {
                    // Reached only for values outside the enum's four members.
                    dist = 0;
                }
                return dist;
            }
            catch (Exception e)
            {
                // Logs the exception and rethrows it, so callers still see it.
                Console.WriteLine(e);
                throw;
            }
        }
        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }
        static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// Item1 is false only when the when-in-use permission is not granted; this method never
        /// requests it. With true, Item2 comes from a fresh fix, or from the last known location if
        /// that call throws, and it can still be null.
        /// </summary>
        public static async Task<Tuple<bool,Location>> GetLocation()
        {
            Location location = null;

            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status != PermissionStatus.Granted)
            {
                return Tuple.Create(false, location);
            }


            try
            {
                location = await Geolocation.GetLocationAsync();
            }
            catch (Exception)
            {
                location = await Geolocation.GetLastKnownLocationAsync();
            }

            return Tuple.Create(true, location);
        }
    }
}
