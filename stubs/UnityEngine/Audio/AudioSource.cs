// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio.AudioMixer(Group): playback state only, no sound.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
        public int frequency = 44100;
        public int channels = 2;
        public int samples => (int)(length * frequency);

        public static AudioClip Create(string _sName, int _iLengthSamples, int _iChannels, int _iFrequency, bool _bStream)
        {
            return new AudioClip { name = _sName, length = (float)_iLengthSamples / _iFrequency, channels = _iChannels, frequency = _iFrequency };
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        private bool m_bPlaying;
        private bool m_bPaused;
        private float m_fStartTime;
        private float m_fPausedAt;
        private readonly List<(AudioClip, float)> m_aoOneShots = new List<(AudioClip, float)>();
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public int priority = 128;
        public float panStereo;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public bool ignoreListenerPause;
        public AudioMixerGroup outputAudioMixerGroup;

        private float clipLength => clip != null && pitch > 0f ? clip.length / pitch : 0f;

        public float time
        {
            get
            {
                if (!m_bPlaying) return 0f;
                float l_fElapsed = (m_bPaused ? m_fPausedAt : Time.time) - m_fStartTime;
                return loop && clipLength > 0f ? (l_fElapsed % clipLength) * pitch : l_fElapsed * pitch;
            }
            set => m_fStartTime = Time.time - value / (pitch > 0f ? pitch : 1f);
        }

        public bool isPlaying
        {
            get
            {
                m_aoOneShots.RemoveAll(l_o => Time.time - l_o.Item2 >= (l_o.Item1 != null ? l_o.Item1.length : 0f));
                if (m_aoOneShots.Count > 0) return true;
                if (!m_bPlaying || m_bPaused || clip == null) return false;
                if (!loop && Time.time - m_fStartTime >= clipLength) m_bPlaying = false;
                return m_bPlaying;
            }
        }

        public void Play()
        {
            m_bPlaying = true;
            m_bPaused = false;
            m_fStartTime = Time.time;
        }

        public void PlayDelayed(float _fDelay)
        {
            Play();
            m_fStartTime += _fDelay;
        }

        public void PlayOneShot(AudioClip _oClip, float _fVolumeScale = 1f)
        {
            if (_oClip != null) m_aoOneShots.Add((_oClip, Time.time));
        }

        public void Stop()
        {
            m_bPlaying = false;
            m_bPaused = false;
            m_aoOneShots.Clear();
        }

        public void Pause()
        {
            if (!m_bPlaying || m_bPaused) return;
            m_bPaused = true;
            m_fPausedAt = Time.time;
        }

        public void UnPause()
        {
            if (!m_bPaused) return;
            m_bPaused = false;
            m_fStartTime += Time.time - m_fPausedAt;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_dParameters = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup;

        public bool SetFloat(string _sName, float _fValue)
        {
            m_dParameters[_sName] = _fValue;
            return true;
        }

        public bool GetFloat(string _sName, out float _fValue) { return m_dParameters.TryGetValue(_sName, out _fValue); }
        public bool ClearFloat(string _sName) { return m_dParameters.Remove(_sName); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
