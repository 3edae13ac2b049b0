/*
 * Base bark request. It holds a serialized event kind, a value and an optional fixed duration,
 * plus runtime fields that applyEvent fills in: the barker, the text and whether the bark may
 * play. Subclasses override applyEvent, isInteractable and getSound. BarkManager reads these
 * results and sets m_fEndTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BarkEvent
{
    public eBarkEvents m_eEvent;
    public float m_fValue;
    public float m_fDuration;
    [NonSerialized] public List<eBarkEvents> m_oHeroEventsCamping = new List<eBarkEvents>();
    [NonSerialized] public bool o_bCanBark = true;
    [NonSerialized] public GameEntity m_oBarkerEntity;
    [NonSerialized] public GameEntity m_oSenderEntity;
    [NonSerialized] public GameEntity m_oTargetEntity;
    [NonSerialized] public string m_sText;
    [NonSerialized] public float m_fEndTime;

    public BarkEvent()
    {
    }

    public BarkEvent(eBarkEvents _eEvent, float _fValue = 0f)
    {
        m_eEvent = _eEvent;
        m_fValue = _fValue;
    }

    public virtual void applyEvent()
    {
    }

    public virtual bool isInteractable()
    {
        return false;
    }

    public virtual SoundUnit getSound()
    {
        return null;
    }

    public bool canBarkWhileCamping()
    {
        return m_oHeroEventsCamping.Contains(m_eEvent);
    }

    /// <summary>
    /// Stays true until the end time that was set when the bark started. An interactable bark's end
    /// time equals its start time.
    /// </summary>
    public bool isPlaying()
    {
        return Time.time < m_fEndTime;
    }
}
