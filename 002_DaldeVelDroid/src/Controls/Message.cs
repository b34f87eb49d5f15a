using Android.App;
using Android.Widget;
using DaldeVel.Controls;

namespace DaldeVel.Droid.Controls
{
    /// <summary>
    /// Shows a short toast using the application context, so it needs no activity.
    /// </summary>
    public class Message : IMessage
    {
        public void ToaskMessage(string Mensagem)
        {
            Toast.MakeText(Application.Context, Mensagem, ToastLength.Short).Show();
        }
    }

}
