/*
 * Shows the given text as a short Android toast, using the application context.
 */
using Android.App;
using Android.Widget;
using DaldeVel.Controls;

[assembly: Xamarin.Forms.Dependency(typeof(DaldeVel.Droid.Controls.Message))]
namespace DaldeVel.Droid.Controls
{
    public class Message : IMessage
    {
        public void ToaskMessage(string Mensagem)
        {
            Toast.MakeText(Application.Context, Mensagem, ToastLength.Short).Show();
        }
    }

}
