/*
 * Declares one audio playback call whose result is reported as a bool.
 */
namespace DaldeVel.Controls
{
    public interface IAudio
    {
        bool PlayAudio();
    }
}
