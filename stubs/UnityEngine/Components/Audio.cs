// Stand-in for Unity's AudioClip and AudioSource (not Unity's code): no sound output; a clip plays for its length on the frame clock.

namespace UnityEngine {
    public class AudioClip : Object {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    /// <summary>
    /// This stub has no loop or volume settings, so a clip always stops once its length has elapsed
    /// on the frame clock.
    /// </summary>
    public class AudioSource : MonoBehaviour {
        public AudioClip clip;
        float time;
        bool playing;
        bool paused;

        public bool isPlaying { get { return playing && !paused; } }

        public void Play() {
            time = 0f;
            paused = false;
            playing = clip != null;
        }

        public void Pause() { paused = playing; }

        public void Stop() {
            playing = paused = false;
            time = 0f;
        }

        void Update() {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time >= clip.length) Stop();
        }
    }
}
