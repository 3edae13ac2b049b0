/// <summary>
/// A bark for an attacker landing a hit, with the damage as the event value; a critical hit uses
/// the critical event and key. Only an adventurer attacker hitting someone other than itself gets a
/// line, and any other case cancels the bark.
/// </summary>
public class BarkEventOnHit : BarkEvent
{
    private GameEntity m_oAttacker;
    private GameEntity m_oTarget;
    private bool m_bCritical;

    public BarkEventOnHit(bool _bCritical, float _fDamage, GameEntity _oAttacker, GameEntity _oTarget)
        : base(_bCritical ? eBarkEvents.ON_CRITICAL_HIT : eBarkEvents.ON_HIT, _fDamage)
    {
        m_bCritical = _bCritical;
        m_oAttacker = _oAttacker;
        m_oTarget = _oTarget;
    }

    public override void applyEvent()
    {
        Adventurer l_oAttacker = StateMachineSingleton<RunStateMachine>.Instance == null ? null : StateMachineSingleton<RunStateMachine>.Instance.getAdventurerFromEntity(m_oAttacker);
        if (l_oAttacker != null && m_oAttacker != m_oTarget)
        {
            SceneSingleton<BarkManager>.Instance.getBark(l_oAttacker, m_bCritical ? "COMBAT_ON_CRITICAL_HIT" : "COMBAT_ON_HIT", eBarkType.ADVENTURER);
        }
        else
        {
            o_bCanBark = false;
        }
    }
}
