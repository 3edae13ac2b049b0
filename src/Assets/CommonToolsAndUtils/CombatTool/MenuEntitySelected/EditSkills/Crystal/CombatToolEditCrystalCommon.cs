/*
 * Abstract base implementing ICombatToolEditSkills that gives subclasses such as
 * CombatToolEditCrystalRunes a protected crystal-skills UI and a skills list controller.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected.EditSkills.Crystal
{
    public abstract class CombatToolEditCrystalCommon : Behavior, ICombatToolEditSkills
    {
        [SerializeField]
        protected CombatToolEditCrystalSpecificSkillsUI m_oUI = null;
        [SerializeField]
        protected SkillsListController m_oSkillsListController = null;
    }
}
