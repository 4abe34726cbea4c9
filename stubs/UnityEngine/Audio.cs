// Stand-in for the Unity engine: audio clips and sources. Nothing is heard;
// a playing source's time runs on (with its pitch) until the clip ends or loops.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] d, int offsetSamples)
        {
            if (d == null || offsetSamples < 0) return false;
            System.Array.Copy(d, 0, data, offsetSamples * channels, System.Math.Min(d.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] d, int offsetSamples)
        {
            if (d == null || offsetSamples < 0) return false;
            System.Array.Copy(data, offsetSamples * channels, d, 0, System.Math.Min(d.Length, data.Length - offsetSamples * channels));
            return true;
        }

        /// <summary>
        /// Always reports success here with nothing loaded, whereas Unity actually loads the clip
        /// data and can report failure.
        /// </summary>
        public bool LoadAudioData() { return true; }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool paused;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public bool loop;
        public float pitch = 1f;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;
        public float volume = 1f;

        public void Play()
        {
            if (!paused) time = 0f;
            paused = false;
            isPlaying = clip != null;
        }

        public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
        public void Stop() { isPlaying = false; paused = false; time = 0f; }

        internal void Tick(float dt)
        {
            if (!isPlaying || AudioListener.pause || !enabled) return;
            time += dt * pitch;
            float len = clip.length;
            if (time < len) return;
            if (loop && len > 0f) time %= len;
            else Stop();
        }
    }
}
