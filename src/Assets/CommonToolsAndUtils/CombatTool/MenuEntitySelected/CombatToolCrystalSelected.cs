/*
 * Keeps a selected crystal's UI component and two Inspector-set states, named for editing skills
 * and editing its level.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected
{
    public class CombatToolCrystalSelected : Behavior
    {
        [SerializeField]
        private CombatToolCrystalSelectedUI m_oUI = null;
        [SerializeField]
        private State m_oEditSkillsState = null;
        [SerializeField]
        private State m_oEditLevelState = null;
    }
}
