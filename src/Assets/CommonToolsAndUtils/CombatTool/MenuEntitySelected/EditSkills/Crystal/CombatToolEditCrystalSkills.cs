/*
 * Keeps the crystal-skills UI component and two Inspector-set states, named for editing runes and
 * editing jewels. It derives from Behavior directly, not from CombatToolEditCrystalCommon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.MenuEntitySelected.EditSkills.Crystal
{
    public class CombatToolEditCrystalSkills : Behavior
    {
        [SerializeField]
        private CombatToolEditCrystalSkillsUI   m_oUI                       = null;

        [SerializeField]
        private State                           m_oEditRunesState           = null;
        [SerializeField]
        private State                           m_oEditJewelsState          = null;
    }
}
