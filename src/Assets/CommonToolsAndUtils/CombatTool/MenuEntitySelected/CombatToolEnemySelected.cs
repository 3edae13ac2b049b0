/*
 * Keeps a selected enemy's UI component and two Inspector-set states, named for triggering an
 * interruption skill and adding a follower.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected
{
    public class CombatToolEnemySelected : Behavior
    {
        [SerializeField]
        private CombatToolEnemySelectedUI m_oUI = null;
        [SerializeField]
        private State m_oTriggerInterruptionSkillState = null;
        [SerializeField]
        private State m_oAddFollowerState = null;
    }
}
