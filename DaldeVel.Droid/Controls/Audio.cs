using Android.App;
using Android.Media;
using DaldeVel.Controls;

[assembly: Xamarin.Forms.Dependency(typeof(DaldeVel.Droid.Controls.Audio))]
namespace DaldeVel.Droid.Controls
{
    /// <summary>
    /// Plays the bundled bmoto sound once per call through the application context.
    /// </summary>
    public class Audio : IAudio
    {
        MediaPlayer _mediaPlayer;
        public bool PlayAudio()
        {
            // Each call makes a new player and releases the previous one.
            _mediaPlayer?.Release();
            _mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.bmoto);
            _mediaPlayer.Start();

            return true;
        }
    }
}
