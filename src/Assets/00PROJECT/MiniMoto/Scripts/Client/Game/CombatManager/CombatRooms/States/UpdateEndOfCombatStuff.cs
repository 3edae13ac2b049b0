/*
 * State that, on each update, moves to the configured state once the current combat data has a
 * null or empty objectives list.
 */
using UnityEngine;

public class UpdateEndOfCombatStuff : State
{
    [SerializeField] private State m_oTransitionTo;

    public override void update()
    {
        base.update();
        if (Utils.isNullOrEmpty(StateMachineSingleton<CombatManager>.Instance.m_oCombatData.m_aoCombatObjectives))
        {
            m_oTransitionTo.changeToMe();
        }
    }
}
