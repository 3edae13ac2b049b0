/*
 * On activation, switches to m_oTransitionToIfTrue in a boss scene and to m_oTransitionToIfFalse
 * otherwise.
 */
using UnityEngine;

public class CheckIfBossNode : Behavior
{
    [SerializeField]
    private State m_oTransitionToIfTrue;
    [SerializeField]
    private State m_oTransitionToIfFalse;

    public override void activate()
    {
        if (SceneSingleton<GameplayManager>.Instance.isInBossScene())
        {
            m_oTransitionToIfTrue.changeToMe(false);
        }
        else
        {
            m_oTransitionToIfFalse.changeToMe(false);
        }
    }
}
