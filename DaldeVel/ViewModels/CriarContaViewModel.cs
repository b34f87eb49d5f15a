/*
 * Collects the data for a new account, takes the profile and CNH photos with the device camera,
 * and submits them. ShotCommand fills Pessoa or CNH and their preview images, chosen by the
 * command parameter. The bound U object, Nome and Senha2 hold the typed data. FinalizarCommand
 * copies Nome into U and then checks, in this order, the required fields, the password length, the
 * confirmation and both photos. It then sends U with the two photo streams to
 * WebServices.CreateAccount, and a returned user of type 3 enters the home screen.
 */
using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.Services;
using DaldeVel.Views;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaldeVel.ViewModels
{
    public class CriarContaViewModel : BaseViewModel
    {
        public ImageSource pessoav;
        public ImageSource cnhv;
        public ImageSource docv;

        private string nome;
        private string senha2;

        /// <summary>
        /// Hold the photos taken by ShotCommand; FinalizarCommand refuses to submit while either is
        /// null, and opens a read stream from each when it submits.
        /// </summary>
        public FileResult Pessoa { get; set; } = null;
        public FileResult CNH { get; set; } = null;

        public ImageSource PessoaV
        {
            get => pessoav;
            set => SetProperty(ref pessoav, value);
        }
        public ImageSource CNHV
        {
            get => cnhv;
            set => SetProperty(ref cnhv, value);
        }
        public ImageSource DocV
        {
            get => docv;
            set => SetProperty(ref docv, value);
        }

        private string titulo = "Criar Conta";
        public string Titulo
        {
            get => titulo;
            set => SetProperty(ref titulo, value);
        }

        public string Nome
        {
            get => nome;
            set
            {
                // Besides storing the name, a non-null value rewrites Titulo with its first
                // space-separated word: "Ana Souza" gives "Bem-Vindo Ana", while an empty name or
                // one with a leading space leaves only "Bem-Vindo ".
                SetProperty(ref nome, value);
                if (value != null)
                {
                    Titulo = $"Bem-Vindo {value.Split(' ')[0]}";
                }
            }
        }

        public string Senha2
        {
            get => senha2;
            set => SetProperty(ref senha2, value);
        }
        public User U { get; set; }

        /// <summary>
        /// The parameter picks the target, "CNH" or "Pessoa"; any other string takes no photo. Nome
        /// is copied into U before the camera check, so this happens even when no camera is
        /// available.
        /// </summary>
        public ICommand ShotCommand => new Command(async (e) =>
         {
             U.Pf_nome = Nome;
             string tipo = e as string;
             if (!Camera.CameraSupported)
             {
                 await DisplayAlert("Sem Camera", "Não foi possível acessar a sua camera", "OK");
                 return;
             }

             FileResult file = null;
             switch (tipo)
             {
                 case "CNH":
                     // Both branches call TakePhotoAsync with the same arguments; a null result
                     // shows an alert and leaves any earlier photo and preview unchanged.
                     file = await Camera.TakePhotoAsync(0.6f, 1000, 60);
                     if (file == null)
                     {
                         await DisplayAlert("Ooops!", "Error ao obter o arquivo, tente novamente", "OK");
                         return;
                     }
                     CNH = file;
                     // The preview is built from the file path so the page can show the captured
                     // image next to the stored FileResult.
                     CNHV = ImageSource.FromFile(file.FullPath);

                     break;
                 case "Pessoa":
                     file = await Camera.TakePhotoAsync(0.6f, 1000, 60);
                     if (file == null)
                     {
                         await DisplayAlert("Ooops!", "Error ao obter o arquivo, tente novamente", "OK");
                         return;
                     }
                     Pessoa = file;
                     PessoaV = ImageSource.FromFile(file.FullPath);
                     break;
                 default:
                     break;
             }
         });
        public ICommand FinalizarCommand => new Command(async (e) =>
              {
                  // Carregando is raised here and lowered in finally on every exit, including each
                  // early return after a failed check.
                  Carregando = true;
                  try
                  {
                      // The name and the fixed user type 3 are written into U before validation,
                      // so the checks below see the current Nome.
                      U.Pf_nome = Nome;
                      U.Nome_visivel = Nome;
                      U.Tipo_usuario = 3;
                      // Any of these seven fields being blank or whitespace stops the submission
                      // before the password checks.
                      if (string.IsNullOrWhiteSpace(U.Email) ||
                          string.IsNullOrWhiteSpace(U.Pf_cnh) ||
                          string.IsNullOrWhiteSpace(U.Pf_cpf) ||
                          string.IsNullOrWhiteSpace(U.Pf_nome) ||
                          string.IsNullOrWhiteSpace(U.Pf_rg) ||
                          string.IsNullOrWhiteSpace(U.Senha) ||
                          string.IsNullOrWhiteSpace(U.Celular))
                      {
                          await DisplayAlert("Campos importantes ficaram em branco", "Verifique todos os dados antes de finalizar o cadastro", "Ok");
                          return;
                      }
                      // A password needs at least 6 characters: "12345" (5) is rejected and both
                      // password fields are cleared.
                      if (U.Senha.Length < 6)
                      {
                          await DisplayAlert("Ooops", "Sua senha deve conter pelo menos 6 caracteres", "Ok");
                          U.Senha = string.Empty;
                          Senha2 = string.Empty;
                          // U não avisa mudanças: a tela relê U para limpar a senha.
                          OnPropertyChanged(nameof(U));
                          return;
                      }
                      // On a mismatch only the confirmation is cleared; U.Senha keeps what was
                      // typed.
                      if (U.Senha != Senha2)
                      {
                          await DisplayAlert("Ooops", "As senhas não coincidem. Preencha novamente", "Ok");
                          Senha2 = string.Empty;
                          return;
                      }
                      if (Pessoa == null)
                      {
                          await DisplayAlert("Ooops", "Você precisa inserir uma foto para seu perfil", "Ok");
                          return;
                      }
                      if (CNH == null)
                      {
                          await DisplayAlert("Ooops", "Você precisa enviar a foto de sua CNH", "Ok");
                          return;
                      }

                      // Both streams are opened here, the profile photo first, and sent with U; a
                      // null result is handled below as a connection failure.
                      var user = await WebServices.CreateAccount(U, await Pessoa.OpenReadAsync(), await CNH.OpenReadAsync());
                      if (user != null)
                      {
                          // Per the alert shown, an ID of 0 in the returned user means the email
                          // or CPF is already registered.
                          if (user.ID == 0)
                          {
                              await DisplayAlert("Ooops", "Email ou CPF já cadastrado", "OK");
                              return;
                          }
                          else if (user.Tipo_usuario == 3)
                          {
                              await EntrarNaHome(user);
                              return;
                          }
                          // A created user of any type other than 3 is not logged in, and the type
                          // number picks the wording: 1 gives Administrador, 2 Usuário, anything
                          // else a generic text.
                          var tipoUser = string.Empty;
                          switch (user.Tipo_usuario)
                          {
                              case 1:
                                  tipoUser = "do tipo Administrador";
                                  break;
                              case 2:
                                  tipoUser = "do tipo Usuário";
                                  break;
                              default:
                                  tipoUser = "de outro tipo";
                                  break;
                          }
                          Carregando = false;
                          await DisplayAlert("Ooops", $"Você não pode concluir o login pois sua conta é {tipoUser}. Tente com uma conta do tipo Entregador", "Ok");
                      }
                      else
                      {
                          await DisplayAlert("Ooops", "Ocorreu um erro ao realizar seu cadastro. Verifique sua conexão e tente novamente", "Ok");
                          return;
                      }
                  }
                  catch (Exception ex)
                  {
                      // Any exception, including one from opening the photo streams, is shown to
                      // the user with its full text.
                      await DisplayAlert("Tivemos um problema", $"Veja mais em {ex}", "Ok");
                  }
                  finally
                  {
                      Carregando = false;
                  }
              });

        /// <summary>
        /// U starts as an empty User so the form bindings and both commands can write into it
        /// straight away.
        /// </summary>
        public CriarContaViewModel()
        {
            Carregando = false;
            U = new User();
        }
    }
}
