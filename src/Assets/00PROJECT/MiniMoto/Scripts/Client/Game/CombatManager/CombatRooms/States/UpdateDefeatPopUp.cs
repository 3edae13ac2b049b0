/*
 * Sequenced state whose deactivation only defers to the base behavior.
 */
using UnityEngine;

public class UpdateDefeatPopUp : SequencedState
{
    [SerializeField] private State m_oStateNotInCombat;

    public override void deactivate()
    {
        base.deactivate();
    }
}
