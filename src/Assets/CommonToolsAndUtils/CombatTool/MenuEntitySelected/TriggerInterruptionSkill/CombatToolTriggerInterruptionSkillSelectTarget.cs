/*
 * Keeps only a plain GameObject for the target-selection UI, not a dedicated UI component.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected.TriggerInterruptionSkill
{
    public class CombatToolTriggerInterruptionSkillSelectTarget : Behavior
    {
        [SerializeField]
        private GameObject m_oUI = null;
    }
}
