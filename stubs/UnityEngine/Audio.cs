// Stand-in for Unity's audio: AudioSource, AudioListener, AudioClip (they keep their state; nothing is heard).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float playStart;

        public AudioClip clip { get; set; }
        public float volume = 1f;
        public bool loop;

        // A clip plays for its length on the virtual clock (for ever when looping) until stopped.
        public bool isPlaying { get { return playing && clip != null && (loop || Time.realtimeSinceStartup - playStart < clip.length); } }
        public void Play() { playing = true; playStart = Time.realtimeSinceStartup; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
