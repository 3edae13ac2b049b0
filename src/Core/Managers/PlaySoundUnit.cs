/*
 * A timed event that plays its sound unit at the set volume, passing this transform only when
 * following state, and keeps the returned audio source.
 */
using System;
using UnityEngine;

public class PlaySoundUnit : TimedEvent
{
    public SoundUnit m_oUnit;
    public float m_fVolume = 1f;
    public bool m_bOneShot = true;
    public bool m_bFollowState;
    [NonSerialized] public AudioSource m_oSource;

    public override void play()
    {
        base.play();
        if (m_oUnit != null)
        {
            m_oSource = m_oUnit.play(m_fVolume, m_bOneShot, m_bFollowState ? transform : null);
        }
    }
}
