/*
 * Behavior that polls every update and switches to the configured state as soon as combat is no
 * longer running.
 */
using UnityEngine;

public class WaitForCombatEnded : Behavior
{
    [SerializeField] private State m_oTransitionTo;

    public override void update()
    {
        base.update();

        if (!StateMachineSingleton<CombatManager>.Instance.isInCombat())
        {
            m_oTransitionTo.changeToMe();
        }
    }
}
