/*
 * Keeps one Inspector-set State for each selectable entity kind (adventurer, crystal, enemy and
 * follower), each kind having its own selected-menu Behavior in this namespace.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected
{
    public class CombatToolEntitySelected : Behavior
    {
        [SerializeField]
        private State m_oAdventurerSelected = null;
        [SerializeField]
        private State m_oCrystalSelected = null;
        [SerializeField]
        private State m_oEnemySelected = null;
        [SerializeField]
        private State m_oFollowerSelected = null;
    }
}
