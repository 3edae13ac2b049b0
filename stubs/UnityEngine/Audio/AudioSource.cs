// Stand-in for UnityEngine.AudioSource and AudioClip: playback state only (a clip plays for its length from Play), no sound.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Writable here and 1 second by default. Unity's AudioClip.length is read-only and comes
        /// from the audio data.
        /// </summary>
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        private bool m_bPlaying;
        private float m_fStartTime;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;

        public bool isPlaying
        {
            get
            {
                if (!m_bPlaying || clip == null) return false;
                if (!loop && Time.time - m_fStartTime >= clip.length / Mathf.Max(pitch, 0.01f)) m_bPlaying = false;
                return m_bPlaying;
            }
        }

        public void Play()
        {
            m_bPlaying = true;
            m_fStartTime = Time.time;
        }

        public void PlayDelayed(float _fDelay)
        {
            Play();
            m_fStartTime += _fDelay;
        }

        public void Stop() { m_bPlaying = false; }
    }
}
