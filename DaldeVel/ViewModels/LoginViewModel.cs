/*
 * Drives the login screen: a typed login, an automatic login from saved credentials, password
 * recovery and opening registration. Both logins call WebServices.GetUserAsync and branch on the
 * request status. An accepted user becomes Helpers.CurrentUser, gets its push token uploaded, and
 * replaces the main page with HomeView. A status 4 account is sent to CadastroView instead.
 * Carregando is the shared busy flag, set at the start of each flow and cleared in a finally
 * block.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using DaldeVel.Services;
using DaldeVel.Views;
using DaldeVel.Models;

namespace DaldeVel.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region Props
        string version;
        public string Version
        {
            get { return version; }
            set
            {
                SetProperty(ref version, value);
            }
        }
        string email;
        public string Email
        {
            get { return email; }
            set
            {
                SetProperty(ref email, value);
            }
        }

        string pass;
        public string Pass
        {
            get { return pass; }
            set
            {
                SetProperty(ref pass, value);
            }
        }
        #endregion

        /// <summary>
        /// The property builds a new Command on every read, so the Carregando check inside is what
        /// blocks a second login while one is running.
        /// </summary>
        public ICommand LogarCommand => new Command<object>(async (e) =>
        {
            if (Carregando) { return; }

            try
            {
                Carregando = true;
                // The early returns in this block rely on the finally clause to clear Carregando.
                if (string.IsNullOrEmpty(Email))
                {
                    await DisplayAlert("Oops", "Você precisa inserir um e-mail válido.", "Ok");
                    return;
                }
                else if (!Email.Contains("@"))
                {
                    await DisplayAlert("Oops", "Você precisa inserir um e-mail válido.", "Ok");
                    Carregando = false;
                    return;
                }

                if (string.IsNullOrEmpty(Pass))
                {
                    await DisplayAlert("Oops", "Você precisa inserir sua senha.", "Ok");
                    return;
                }


                // The third argument is false here and true in AutoLogin; the rest of the flow is
                // the same.
                var resp = await WebServices.GetUserAsync(Email, Pass, false);
                switch (resp.RequestStatus)
                {
                    case Request.Status.Ok:
                        //Usuario autenticado
                        var user = resp.Dados;
                        // An Ok that carries no user is answered as no matching user.
                        if (user == null) goto case Request.Status.Empy;

                        // Only a Conta_status of exactly 4 is held back; every other value is
                        // logged in.
                        if (user.Conta_status != 4)
                        {
                            
                            // CurrentUser is set before UpPush and the page change, so anything
                            // reading Helpers.CurrentUser during those steps sees this user.
                            Helpers.CurrentUser = user;

                            //Ok, tudo certo
                            UpPush(user);
                            // The saved credentials come from the returned user, not from the
                            // typed fields, and AutoLogin reads them back on the next start.
                            Helpers.LoginDados(user.Email, user.Senha, Helpers.DadosAcao.Gravar);
                            // Replacing MainPage drops the login page from the navigation stack
                            // rather than pushing on top of it.
                            App.Current.MainPage = new NavigationPage(new HomeView());
                            
                        }else
                        {
                            //Conta nao concluida
                            if (await DisplayAlert("Ooops", "Sua conta não está concluida ainda, use o campo 'Criar Conta' para concluir seu cadastro\nDesejacontinuar o cadastro agora?", "Sim", "Não"))
                                await App.Current.MainPage.Navigation.PushAsync(new CadastroView(user));
                        }
                        break;

                    case Request.Status.Empy:
                        //Usuario não encontrado
                        await DisplayAlert("Zeta Express", "Usuário não encontrado, verifique os dados e tente novamente", "Ok");
                        // Only the password is cleared after a failed login; the e-mail stays
                        // filled in for a retry.
                        Pass = "";
                        break;
                    case Request.Status.Error:
                        // The exception text is shown only if the user answers yes to the first
                        // alert.
                        if (await DisplayAlert("Ooops", "Erro ao realizar o login, verifique sua conexão e tente novamente.\nDeseja ver mais detalhe sobre o erro", "Sim", "Não"))
                            await DisplayAlert("Erro", resp.Exception.Message, "Ok");

                        Pass = "";
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                //Conclui o processo
                Carregando = false;
            }
                      
        });


        /// <summary>
        /// Puts the device token on the user object first, then sends it to the server. It runs
        /// unawaited from both logins, so any failure is only written to the console and never
        /// blocks navigation.
        /// </summary>
        async void UpPush(User user)
        {
            try
            {
                user.Id_push = await PushControl.GetToken();

                await WebServices.UpPushID(user.Id_push);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        //Recuperar a senha
        public ICommand RecuperarCommand => new Command<object>(async (e) =>
        {
            Carregando = true;

            try
            {
                if(string.IsNullOrEmpty(Email) || !Email.Contains("@"))
                {
                    await DisplayAlert("Ooops", "Escreva o email no campo de email de pois click em recuperar senha", "Ok");
                    return;
                }

                var resp = await WebServices.PostRecoveryPass(Email);
                if(resp.RequestStatus == Models.Request.Status.Ok)
                {
                    await DisplayAlert("Zeta Express", "Verifique seu email e siga as instruções para recuperar sua senha", "Ok");
                    return;
                }
                
                await DisplayAlert("Zeta Express", "Não foi possível concluir, verifique sua conexão e tente novamente", "Ok");
            }
            finally
            {
                Carregando = false;
            }


        });


        //Abre a tela de cadastros
        public ICommand CriarCommand => new Command<object>(async (e) =>
        {
            await App.Current.MainPage.Navigation.PushAsync(new CadastroView());
            return;
        });

        public LoginViewModel()
        {
            // Builds the label from App.Versao, e.g. "Versão: " followed by that value. AutoLogin
            // then starts without being awaited, so the constructor returns while it runs.
            Version = "Versão: " + App.Versao;
            //Autologin
            AutoLogin();
        }

        /// <summary>
        /// Tries a login with saved credentials. When nothing is saved, login.Ok is false and the
        /// screen stays as it is.
        /// </summary>
        async void AutoLogin()
        {
            Carregando = true;

            try
            {
                //Verifica se tem login salvo
                var login  =  Helpers.LoginDados();

                // The saved e-mail is put in the Email field before the request, so it stays
                // visible whatever the outcome.
                if(login.Ok)
                {
                    var email = login.Email;
                    Email = email;

                    var senha = login.Senha;

                    //Tem dados salvo
                    var resp = await WebServices.GetUserAsync(email, senha, true);  
                    var user = resp.Dados;
                    switch (resp.RequestStatus)
                    {
                        case Request.Status.Ok:

                            // A user with ID 0 is treated as an error, and its Nome_visivel is
                            // shown as the error detail.
                            if (user != null && user.ID != 0)
                            {
                                if (user.Conta_status != 4)
                                {
                                    //Abre o aplicativo
                                    Helpers.CurrentUser = user;

                                    //Ok, tudo certo
                                    UpPush(user);
                                    // Carregando is cleared before the page is replaced; the
                                    // finally block clears it again later.
                                    Carregando = false;
                                    App.Current.MainPage = new NavigationPage(new HomeView());

                                    
                                }
                                else
                                {
                                    //Conta não concluida 
                                    if (await DisplayAlert("Ooops", "Sua conta não está concluida, finalize o cadastro antes de continuar \nDesejacontinuar o cadastro agora?", "Sim", "Não"))
                                        await App.Current.MainPage.Navigation.PushAsync(new CadastroView(user));
                                }
                            }
                            else if (user != null && user.ID == 0)
                            {
                                if (await DisplayAlert("Ooops", "Erro ao realizar o login, verifique sua conexão e tente novamente.\nDeseja ver mais detalhe sobre o erro", "Sim", "Não"))
                                    await DisplayAlert("Erro", user.Nome_visivel, "Ok");
                            }
                            else
                            {
                                // Reached only for an Ok that carries no user.
                                Helpers.LoginDados("", "", Helpers.DadosAcao.Apagar);
                                await DisplayAlert("Ooops", "Não foi localizado o seu cadastro, você precisará realizar o login novamente", "Ok");
                            }

                            break;
                        case Request.Status.Empy:
                            // Removes the stored credentials so the next start does not try the
                            // same login again.
                            Helpers.LoginDados("", "", Helpers.DadosAcao.Apagar);
                            await DisplayAlert("Ooops", "Não foi localizado o seu cadastro, você precisará realizar o login novamente", "Ok");


                            break;
                        case Request.Status.Error:
                            // The details are the request's exception, as in the typed login.
                            if (await DisplayAlert("Ooops", "Erro ao realizar o login, verifique sua conexão e tente novamente.\nDeseja ver mais detalhe sobre o erro", "Sim", "Não"))
                                await DisplayAlert("Erro", resp.Exception.Message, "Ok");
                            break;
                        default:
                            break;
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception, including one from reading the saved data, is only written to the
                // console, and the finally block still clears Carregando.
                Console.WriteLine("Erro no autologin: " + e); 
                return;
            }
            finally
            {
                //Conclui
                Carregando = false;
            }
        }
    }
}
