/*
 * Keeps three Inspector-set states, named for editing character skills, editing crystal skills and
 * returning to the main menu idle state.
 */
using UnityEngine;


namespace Rift.CombatTool.MenuEntitySelected.EditSkills
{
    public class CombatToolEditSkills : Behavior
    {
        [SerializeField]
        private State m_oEditCharacterSkillsState = null;
        [SerializeField]
        private State m_oEditCrystalSkillsState = null;
        [SerializeField]
        private State m_oMainMenuIdleState = null;
    }
}
