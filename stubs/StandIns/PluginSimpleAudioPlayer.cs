// Stand-in for Xam.Plugin.SimpleAudioPlayer (not served by NuGet here): a sound played is reported
// by the phone (Phone.Report).
using StandIns;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(string fileName);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new Player();

        class Player : ISimpleAudioPlayer
        {
            string sound;
            public bool Load(string fileName) { sound = fileName; return true; }
            public void Play() => Phone.Report("sound: " + sound);
        }
    }
}
