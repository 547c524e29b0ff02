// Stand-in for Unity's UnityEngine.AudioSource and AudioClip: nothing is heard; the source keeps
// its clip, volume (for the game's music class) and playing state, and remembers the last clip it was asked to play.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        // Stand-in only: the clip last started by Play or PlayOneShot, and the scale it was given.
        public AudioClip lastPlayed { get; private set; }
        public float lastVolumeScale { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            lastPlayed = clip;
            lastVolumeScale = 1f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastPlayed = clip;
            lastVolumeScale = volumeScale;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
