/*
 * Plays sound units on a pool of child AudioSources, reusing any source that is not being tracked
 * and creating a new one when every source is busy. Each tracked source maps to a record holding
 * its base volume, whether the sound-effects or the music slider scales it, and its fade state.
 * Music and ambience each keep one held source, and starting a different track fades out the old
 * one. Update advances fades in unscaled time and stops a source when its fade ends. It also drops
 * finished, unheld sounds from the map so their sources can be used again.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : SceneSingleton<AudioManager>
{
    /// <summary>
    /// Playback record for one source. While m_bHeld is set, the entry stays in the map after the
    /// clip stops, so the source is not reused until it is stopped explicitly.
    /// </summary>
    private class PlayingSound
    {
        public SoundUnit m_oUnit;
        public float m_fBaseVolume;
        public bool m_bSFX;
        public bool m_bHeld;
        public bool m_bFading;
        public float m_fFadeFrom;
        public float m_fFadeDuration;
        public float m_fFadeElapsed;
    }

    /// <summary>
    /// A pooled source counts as busy exactly while it is a key of m_dPlaying.
    /// </summary>
    private readonly List<AudioSource> m_aoSources = new List<AudioSource>();
    private readonly Dictionary<AudioSource, PlayingSound> m_dPlaying = new Dictionary<AudioSource, PlayingSound>();
    private AudioSource m_oMusicSource;
    private AudioSource m_oAmbienceSource;
    private SoundUnit m_oCurrentMusic;
    private SoundUnit m_oCurrentAmbience;
    /// <summary>
    /// Slider multipliers in the range 0 to 1, applied on top of each sound's base volume.
    /// </summary>
    private float m_fMusicVolume = 1f;
    private float m_fSoundVolume = 1f;

    /// <summary>
    /// Returns Instance, first creating a persistent GameObject that carries this component when no
    /// instance exists yet.
    /// </summary>
    public static AudioManager get()
    {
        if (Instance == null)
        {
            GameObject l_oObject = new GameObject("AudioManager");
            DontDestroyOnLoad(l_oObject);
            l_oObject.AddComponent<AudioManager>();
        }
        return Instance;
    }

    /// <summary>
    /// Loads the saved slider values before any sound plays. Without saved options both sliders
    /// stay at 1.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (DataManager.SaveDataOptions != null)
        {
            m_fMusicVolume = DataManager.SaveDataOptions.m_fMusicVolume;
            m_fSoundVolume = DataManager.SaveDataOptions.m_fFXVolume;
        }
    }

    public AudioSource playSoundUnit(SoundUnit _oUnit, float _fVolume = 1f, bool _bOneShot = true, float _fDelay = 0f, bool _bSFX = true, bool _bIgnorePause = false, Transform _oFollow = null)
    {
        if (_oUnit == null)
        {
            return null;
        }
        AudioSource l_oSource = getFreeSource();
        // Example: a unit with volume 0.8 played at 0.5 gets a base of 0.4, and with the sound
        // slider at 0.5 the source plays at 0.2. Looping units start held, so Update never drops
        // them.
        PlayingSound l_oSound = new PlayingSound { m_oUnit = _oUnit, m_fBaseVolume = _oUnit.m_fVolume * _fVolume, m_bSFX = _bSFX, m_bHeld = _oUnit.m_bLoop };
        // The source is registered before playback starts, which marks it busy so getFreeSource
        // will not hand it out again.
        m_dPlaying[l_oSource] = l_oSound;
        l_oSource.clip = _oUnit.getClip();
        l_oSource.loop = _oUnit.m_bLoop;
        l_oSource.pitch = _oUnit.getPitch();
        l_oSource.ignoreListenerPause = _bIgnorePause;
        l_oSource.volume = l_oSound.m_fBaseVolume * (_bSFX ? m_fSoundVolume : m_fMusicVolume);
        // The position is copied once, so the source stays where it started and does not keep
        // following the transform.
        if (_oFollow != null)
        {
            l_oSource.transform.position = _oFollow.position;
        }
        if (_fDelay > 0f)
        {
            l_oSource.PlayDelayed(_fDelay);
        }
        else
        {
            l_oSource.Play();
        }
        return l_oSource;
    }

    public void playMusic(SoundUnit _oMusic, float _fFadeDuration = 1f)
    {
        // The same music is already active, so it keeps playing without a restart. The ContainsKey
        // check catches a source that was stopped or already released.
        if (_oMusic == m_oCurrentMusic && m_oMusicSource != null && m_dPlaying.ContainsKey(m_oMusicSource))
        {
            return;
        }
        // The old track fades on its own source while the new one starts at full level at once, so
        // the two overlap for the length of the fade.
        stopMusic(_fFadeDuration);
        m_oCurrentMusic = _oMusic;
        // Music passes false for the SFX flag, so the music slider scales it. It also ignores
        // listener pause, so it keeps playing while the listener is paused.
        m_oMusicSource = playSoundUnit(_oMusic, 1f, false, 0f, false, true);
        // Holding keeps a non-looping track registered after it ends, so only stop or a finished
        // fade frees its source.
        hold(m_oMusicSource);
    }

    public void stopMusic(float _fFadeDuration = 1f)
    {
        if (m_oMusicSource != null)
        {
            fadeOutAndStop(m_oMusicSource, _fFadeDuration);
        }
        // The slots are cleared at once, so a following playMusic starts fresh even while the old
        // source is still fading out.
        m_oMusicSource = null;
        m_oCurrentMusic = null;
    }

    public void playAmbience(SoundUnit _oAmbience, float _fFadeDuration = 1f)
    {
        if (_oAmbience == m_oCurrentAmbience && m_oAmbienceSource != null && m_dPlaying.ContainsKey(m_oAmbienceSource))
        {
            return;
        }
        stopAmbience(_fFadeDuration);
        m_oCurrentAmbience = _oAmbience;
        // Ambience passes true for the SFX flag, so the sound-effects slider scales it rather than
        // the music slider.
        m_oAmbienceSource = playSoundUnit(_oAmbience, 1f, false, 0f, true, true);
        hold(m_oAmbienceSource);
    }

    public void stopAmbience(float _fFadeDuration = 1f)
    {
        if (m_oAmbienceSource != null)
        {
            fadeOutAndStop(m_oAmbienceSource, _fFadeDuration);
        }
        m_oAmbienceSource = null;
        m_oCurrentAmbience = null;
    }

    private void hold(AudioSource _oSource)
    {
        PlayingSound l_oSound;
        if (_oSource != null && m_dPlaying.TryGetValue(_oSource, out l_oSound))
        {
            l_oSound.m_bHeld = true;
        }
    }

    /// <summary>
    /// An untracked source, or a duration of zero or less, stops at once. Otherwise the fade starts
    /// from the current volume and Update finishes it.
    /// </summary>
    public void fadeOutAndStop(AudioSource _oSource, float _fDuration)
    {
        if (_oSource == null)
        {
            return;
        }
        PlayingSound l_oSound;
        if (!m_dPlaying.TryGetValue(_oSource, out l_oSound) || _fDuration <= 0f)
        {
            stop(_oSource);
            return;
        }
        l_oSound.m_bFading = true;
        l_oSound.m_fFadeFrom = _oSource.volume;
        l_oSound.m_fFadeDuration = _fDuration;
        l_oSound.m_fFadeElapsed = 0f;
    }

    /// <summary>
    /// Stops playback and frees the source for reuse. If the source was the current music or
    /// ambience, that slot is cleared too, so playMusic and playAmbience no longer treat it as
    /// playing.
    /// </summary>
    public void stop(AudioSource _oSource)
    {
        if (_oSource == null)
        {
            return;
        }
        _oSource.Stop();
        m_dPlaying.Remove(_oSource);
        if (_oSource == m_oMusicSource)
        {
            m_oMusicSource = null;
            m_oCurrentMusic = null;
        }
        if (_oSource == m_oAmbienceSource)
        {
            m_oAmbienceSource = null;
            m_oCurrentAmbience = null;
        }
    }

    public void stopAllSounds()
    {
        // Loops over a copy of the keys because stop removes entries from the map. Music and
        // ambience are left playing.
        foreach (AudioSource l_oSource in new List<AudioSource>(m_dPlaying.Keys))
        {
            if (l_oSource != m_oMusicSource && l_oSource != m_oAmbienceSource)
            {
                stop(l_oSource);
            }
        }
    }

    public void setMusicVolume(float _fVolume)
    {
        m_fMusicVolume = Mathf.Clamp01(_fVolume);
        applyVolumes();
    }

    public void setSoundVolume(float _fVolume)
    {
        m_fSoundVolume = Mathf.Clamp01(_fVolume);
        applyVolumes();
    }

    private void applyVolumes()
    {
        foreach (KeyValuePair<AudioSource, PlayingSound> l_oPair in m_dPlaying)
        {
            // Fading sources are skipped so a slider change does not jump a fade back up. Their
            // volume keeps following the fade from the value it had when the fade began.
            if (!l_oPair.Value.m_bFading)
            {
                l_oPair.Key.volume = l_oPair.Value.m_fBaseVolume * (l_oPair.Value.m_bSFX ? m_fSoundVolume : m_fMusicVolume);
            }
        }
    }

    /// <summary>
    /// Returns the first pooled source that is not busy, skipping null entries, which stay in the
    /// list. A new source is parented to this manager with playOnAwake off and is named by its pool
    /// index, so the fourth one becomes AudioSource_3.
    /// </summary>
    private AudioSource getFreeSource()
    {
        for (int i = 0; i < m_aoSources.Count; ++i)
        {
            if (m_aoSources[i] != null && !m_dPlaying.ContainsKey(m_aoSources[i]))
            {
                return m_aoSources[i];
            }
        }
        GameObject l_oObject = new GameObject("AudioSource_" + m_aoSources.Count);
        l_oObject.transform.SetParent(transform, false);
        AudioSource l_oSource = l_oObject.AddComponent<AudioSource>();
        l_oSource.playOnAwake = false;
        m_aoSources.Add(l_oSource);
        return l_oSource;
    }

    private void Update()
    {
        // Loops over a copy of the keys because stop and Remove change the map during the loop.
        foreach (AudioSource l_oSource in new List<AudioSource>(m_dPlaying.Keys))
        {
            PlayingSound l_oSound = m_dPlaying[l_oSource];
            if (l_oSound.m_bFading)
            {
                // Unscaled time lets fades finish even when Time.timeScale is zero. Example: a 1 s
                // fade from 0.6 reaches progress 0.25 after 0.25 s, giving a volume of 0.45.
                l_oSound.m_fFadeElapsed += Time.unscaledDeltaTime;
                float l_fProgress = Mathf.Clamp01(l_oSound.m_fFadeElapsed / l_oSound.m_fFadeDuration);
                l_oSource.volume = Mathf.Lerp(l_oSound.m_fFadeFrom, 0f, l_fProgress);
                if (l_fProgress >= 1f)
                {
                    stop(l_oSource);
                }
            }
            else if (!l_oSound.m_bHeld && !l_oSource.isPlaying)
            {
                // A finished one-shot is only removed from the map, not stopped, which returns its
                // source to the pool.
                m_dPlaying.Remove(l_oSource);
            }
        }
    }
}
