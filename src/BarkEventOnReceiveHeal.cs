/// <summary>
/// A bark event for a heal: the constructor records the performer, the target and the blight,
/// status and campfire flags, and applyEvent resolves both entities to adventurers and asks the
/// bark manager for a line spoken by the performer about the target.
/// </summary>
public class BarkEventOnReceiveHeal : BarkEvent
{
    private GameEntity m_oPerformer;
    private GameEntity m_oTarget;
    private bool m_bBlight;
    private bool m_bStatus;
    private bool m_bCampfire;
    public BarkEventOnReceiveHeal(float _fAmount, GameEntity _oPerformer, GameEntity _oTarget, bool _bBlight, bool _bCampfire, bool _bStatus = false)
        : base(_bStatus ? eBarkEvents.ON_RECEIVE_HEAL : eBarkEvents.ON_HEAL_DETRIMENT, _fAmount)
    {
        m_oPerformer = _oPerformer;
        m_oTarget = _oTarget;
        m_bBlight = _bBlight;
        m_bStatus = _bStatus;
        m_oHeroEventsCamping.Add(eBarkEvents.ON_HEAL_DETRIMENT);
        m_bCampfire = _bCampfire;
    }

    public override void applyEvent()
    {
        Adventurer oPerformer = StateMachineSingleton<RunStateMachine>.Instance.getAdventurerFromEntity(m_oPerformer);
        Adventurer oTarget = StateMachineSingleton<RunStateMachine>.Instance.getAdventurerFromEntity(m_oTarget);
        if (oPerformer != null && oTarget != null)
        {
            // Blight outranks status when picking the key, and the campfire flag only adds a
            // suffix; for example, blight, status and campfire all true give
            // CAMPINGUI_RECEIVE_HEAL_BLIGHT_Campfire.
            SceneSingleton<BarkManager>.Instance.getBark(oPerformer, (m_bBlight ? "CAMPINGUI_RECEIVE_HEAL_BLIGHT" : (m_bStatus ? "CAMPINGUI_RECEIVE_HEAL_STATUS" : "CAMPINGUI_RECEIVE_HEAL")) + (m_bCampfire ? "_Campfire" : ""), eBarkType.ADVENTURER, oTarget);
            if (m_bBlight && !SceneSingleton<Campfire>.Instance.checkSpeakHeal(oTarget))
            {
                o_bCanBark = false;
            }
        }
        else
        {
            // The bark is cancelled if either entity has no matching adventurer.
            o_bCanBark = false;
        }
    }
}
