/// <summary>
/// A camp bark event for receiving a buff: the constructor keeps only the giving entity, and
/// applyEvent looks up that entity's adventurer and asks the bark manager for an adventurer-type
/// line, or clears o_bCanBark when no adventurer matches.
/// </summary>
public class BarkEventOnReceiveBuffCampfire : BarkEvent
{
    private GameEntity m_oEntity;

    public BarkEventOnReceiveBuffCampfire(GameEntity _oReceiver, GameEntity _oGiver)
        : base(eBarkEvents.ADVENTURER_ON_RECEIVE_BUFF)
    {
        m_oEntity = _oGiver;
        m_oHeroEventsCamping.Add(eBarkEvents.ADVENTURER_ON_RECEIVE_BUFF);
    }

    public override void applyEvent()
    {
        Adventurer oAdventurer = StateMachineSingleton<RunStateMachine>.Instance.getAdventurerFromEntity(m_oEntity);
        if (oAdventurer != null)
        {
            // The key gets the _Campfire suffix only while the campfire's
            // m_bInizializeCampfireDone flag is still false.
            SceneSingleton<BarkManager>.Instance.getBark(oAdventurer, "CAMPINGUI_CONFIRM_ADVENTURER-RECEIVE_BUFF" + (SceneSingleton<Campfire>.Instance.m_bInizializeCampfireDone ? "" : "_Campfire"), eBarkType.ADVENTURER);
        }
        else
        {
            o_bCanBark = false;
        }
    }
}
