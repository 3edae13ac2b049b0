/// <summary>
/// A bark for a target taking a hit. Only an adventurer target that receives damage above zero gets
/// the receive-hit line; a zero-damage hit or a non-adventurer target cancels the bark.
/// </summary>
public class BarkEventOnReceiveHit : BarkEvent
{
    private GameEntity m_oAttacker;
    private GameEntity m_oTarget;

    public BarkEventOnReceiveHit(float _fDamage, GameEntity _oAttacker, GameEntity _oTarget)
        : base(eBarkEvents.ON_RECEIVE_HIT, _fDamage)
    {
        m_oAttacker = _oAttacker;
        m_oTarget = _oTarget;
    }

    public override void applyEvent()
    {
        Adventurer l_oTarget = StateMachineSingleton<RunStateMachine>.Instance == null ? null : StateMachineSingleton<RunStateMachine>.Instance.getAdventurerFromEntity(m_oTarget);
        if (l_oTarget != null && m_fValue > 0f)
        {
            SceneSingleton<BarkManager>.Instance.getBark(l_oTarget, "COMBAT_ON_RECEIVE_HIT", eBarkType.ADVENTURER);
        }
        else
        {
            o_bCanBark = false;
        }
    }
}
