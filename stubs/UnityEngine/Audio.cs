// Stand-in of Unity's audio, not a sound device: nothing is heard. An AudioSource prints what it
// starts, pauses and stops; a clip is blank and lasts one second; `show` prints what is playing.
using System.Globalization;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get { return 1f; } }

        public bool isReadyToPlay { get { return true; } }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;

        protected internal override string StandInView() { return "low-pass " + cutoffFrequency.ToString(CultureInfo.InvariantCulture) + " Hz"; }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        float startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;

        public float time
        {
            get
            {
                if (!playing || clip == null) return startTime;
                var t = startTime + (Time.time - startedAt);
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                startTime = value;
                startedAt = Time.time;
            }
        }

        public bool isPlaying
        {
            get { return playing && clip != null && Time.time >= startedAt && (loop || startTime + (Time.time - startedAt) < clip.length); }
        }

        string Describe() { return "\"" + (clip == null ? "none" : clip.name) + "\" loop " + loop + " volume " + volume.ToString("0.00", CultureInfo.InvariantCulture); }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
            Debug.Log("[audio] play " + Describe());
        }

        public void PlayDelayed(float delay)
        {
            playing = true;
            startedAt = Time.time + delay;
            Debug.Log("[audio] play in " + delay.ToString(CultureInfo.InvariantCulture) + "s " + Describe());
        }

        public void Pause()
        {
            startTime = time;
            playing = false;
            Debug.Log("[audio] pause " + Describe());
        }

        public void Stop()
        {
            playing = false;
            startTime = 0f;
            Debug.Log("[audio] stop " + Describe());
        }

        protected internal override string StandInView() { return "audio " + Describe() + (isPlaying ? " playing" : ""); }
    }
}
