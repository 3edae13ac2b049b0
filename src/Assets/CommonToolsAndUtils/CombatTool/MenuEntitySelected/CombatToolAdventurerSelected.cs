/*
 * Keeps a selected adventurer's UI component and three Inspector-set states, named for editing
 * skills, editing equipment and adding a follower.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected
{
    public class CombatToolAdventurerSelected : Behavior
    {
        [SerializeField]
        private CombatToolAdventurerSelectedUI m_oUI = null;
        [SerializeField]
        private State m_oEditSkillsState = null;
        [SerializeField]
        private State m_oEditEquipmentState = null;
        [SerializeField]
        private State m_oAddFollowerState = null;
    }
}
