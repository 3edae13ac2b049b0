/*
 * A dialogue bark takes its text from the debug string when one is set, otherwise from the
 * translation of its key. It can play only with both text and a preset barker, may play while
 * camping, and can be made interactable with its own sound.
 */
using System;

[Serializable]
public class BarkEventOnDialogue : BarkEvent
{
    public bool m_bInteractable;
    public SoundUnit m_oCustomSound;
    public string m_sDebugText;
    public string m_sI2Key;

    public BarkEventOnDialogue() : base(eBarkEvents.ON_DIALOGUE)
    {
        m_oHeroEventsCamping.Add(eBarkEvents.ON_DIALOGUE);
    }

    public override void applyEvent()
    {
        if (!string.IsNullOrEmpty(m_sDebugText))
        {
            m_sText = m_sDebugText;
        }
        else if (!string.IsNullOrEmpty(m_sI2Key))
        {
            m_sText = Utils.getTranslation(m_sI2Key);
        }
        o_bCanBark = !string.IsNullOrEmpty(m_sText) && m_oBarkerEntity != null;
    }

    public override bool isInteractable()
    {
        return m_bInteractable;
    }

    public override SoundUnit getSound()
    {
        return m_oCustomSound;
    }
}
