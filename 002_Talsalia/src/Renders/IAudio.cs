/*
 * Declares a platform hook that plays an audio file by name.
 */
namespace Talsalia.Renders
{
    public interface IAudio
    {
        void PlayAudioFile(string fileName);
    }
}
