/*
 * Branches on the party's arc-node flag. When the flag is unset, it jumps to the configured state
 * without finishing. Otherwise it finishes so the sequence continues.
 */
using UnityEngine;

public class MapArcNodeCheckIfDisappear : Behavior
{
    [SerializeField]
    private State m_oTransitionTo;

    public override void activate()
    {
        base.activate();
        if(!StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_bArcNodeNeedsToDisapear)
        {
            m_oTransitionTo.changeToMe(false);
            return;
        }
        m_bFinished = true;
    }
}
