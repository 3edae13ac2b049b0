/*
 * Waits while the party moves on the map. When the party stops, it picks the arc or treasure state
 * from the type of the party's current event. When the party goes idle instead, it moves to the
 * to-node state.
 */
using UnityEngine;

public class WaitForStopMovingParty : Behavior
{
    [SerializeField] private State m_oTreasureFoundState;
    [SerializeField] private State m_oArcFoundState;
    [SerializeField] private State m_oToNodeState;

    public override void update()
    {
        base.update();

        if (StateMachineSingleton<MapManager>.Instance.m_oMapParty.isStopped())
        {
            // The match is on the exact runtime type, so subclasses of these events match neither
            // branch. A stopped party with another event type causes no transition.
            var tPartyEvent = StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_oEvent.GetType();

            if (tPartyEvent == typeof(ArcNodeMapPartyEvent))
            {
                m_oArcFoundState.changeToMe(false);
            }
            else if (tPartyEvent == typeof(TreasureMapPartyEvent))
            {
                m_oTreasureFoundState.changeToMe(false);
            }
        }
        else if (StateMachineSingleton<MapManager>.Instance.m_oMapParty.isIdle())
        {
            m_oToNodeState.changeToMe(false);
        }
    }
}
