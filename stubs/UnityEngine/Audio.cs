// Stand-in for the Unity engine's audio: state only, no sound; a playing source stops once its clip's length has passed.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string strName, float fLength)
        {
            name = strName;
            length = fLength;
        }

        public float length { get; private set; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float panStereo;
        public float maxDistance = 500f;
        private bool m_bPlaying;
        private float m_fStartTime;

        // Playing from Play (or after PlayDelayed's delay) until the clip's length has passed (unscaled frame time), or Stop.
        public bool isPlaying
        {
            get
            {
                float t = Time.unscaledTime - m_fStartTime;
                return m_bPlaying && clip != null && t >= 0f && (loop || t < clip.length);
            }
        }

        // Seconds into the clip.
        public float time
        {
            get
            {
                float t = m_bPlaying ? System.Math.Max(0f, Time.unscaledTime - m_fStartTime) : 0f;
                return clip == null || clip.length <= 0f ? 0f : loop ? t % clip.length : System.Math.Min(t, clip.length);
            }
            set { m_fStartTime = Time.unscaledTime - value; }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float fDelay)
        {
            m_bPlaying = true;
            m_fStartTime = Time.unscaledTime + fDelay;
        }

        public void Stop() { m_bPlaying = false; }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        internal override void EngineDisable() { Stop(); }
    }
}
