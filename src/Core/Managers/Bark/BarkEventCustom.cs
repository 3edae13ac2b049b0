/*
 * A custom bark uses its preset barker or, failing that, a random hero other than the sender. It
 * asks BarkManager for the line keyed BARK_ followed by the upper-cased custom event name. When
 * the barker maps to no adventurer, the bark marks itself unable to play.
 */
using System;

[Serializable]
public class BarkEventCustom : BarkEvent
{
    public eBarkEvent m_eCustomEvent;

    public BarkEventCustom() : base(eBarkEvents.CUSTOM)
    {
    }

    public BarkEventCustom(eBarkEvent _eCustomEvent) : base(eBarkEvents.CUSTOM)
    {
        m_eCustomEvent = _eCustomEvent;
    }

    public override void applyEvent()
    {
        GameEntity l_oBarker = m_oBarkerEntity != null ? m_oBarkerEntity : SceneSingleton<BarkManager>.Instance.getRandomHero(m_oSenderEntity);
        Adventurer l_oAdventurer = l_oBarker == null || StateMachineSingleton<RunStateMachine>.Instance == null ? null : StateMachineSingleton<RunStateMachine>.Instance.getAdventurerFromEntity(l_oBarker);
        if (l_oAdventurer != null)
        {
            SceneSingleton<BarkManager>.Instance.getBark(l_oAdventurer, "BARK_" + m_eCustomEvent.ToString().ToUpperInvariant(), eBarkType.ADVENTURER);
        }
        else
        {
            o_bCanBark = false;
        }
    }
}
