/*
 * Keeps the interruption-skill UI component, a separate target-selection Behavior and a state
 * named for returning to the main menu idle state, all set in the Inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.MenuEntitySelected.TriggerInterruptionSkill
{
    public class CombatToolTriggerInterruptionSkill : Behavior
    {
        [SerializeField]
        private CombatToolTriggerInterruptionSkillUI m_oUI = null;
        [SerializeField]
        private CombatToolTriggerInterruptionSkillSelectTarget m_oSelectTargetBehaviour = null;
        [SerializeField]
        private State m_oMainMenuIdleState = null;
    }
}
