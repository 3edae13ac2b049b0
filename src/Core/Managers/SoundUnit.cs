/*
 * Asset describing one playable sound: a pool of clips picked at random, a volume, a pitch range,
 * and loop and music flags. play hands the asset to AudioManager.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Rift/SoundUnit")]
public class SoundUnit : ScriptableObject
{
    public AudioClip[] m_aoClips = new AudioClip[0];
    public float m_fVolume = 1f;
    public Vector2 m_vPitch = Vector2.one;
    public bool m_bLoop;
    public bool m_bMusic;

    public AudioClip getClip()
    {
        if (m_aoClips == null || m_aoClips.Length == 0)
        {
            return null;
        }
        return m_aoClips.Length == 1 ? m_aoClips[0] : m_aoClips[Random.Range(0, m_aoClips.Length)];
    }

    public float getPitch()
    {
        // Equal bounds skip the random call, so the default (1, 1) always gives a pitch of exactly
        // 1.
        return m_vPitch.x == m_vPitch.y ? m_vPitch.x : Random.Range(m_vPitch.x, m_vPitch.y);
    }

    public AudioSource play(float _fVolume = 1f, bool _bOneShot = true, Transform _oFollow = null, bool _bIgnorePause = false)
    {
        // Sounds not flagged as music are passed with the opposite flag set.
        return AudioManager.get().playSoundUnit(this, _fVolume, _bOneShot, 0f, !m_bMusic, _bIgnorePause, _oFollow);
    }
}
