/*
 * Stores the Inspector-set widgets of the interruption-skill menu. These are a root object, a
 * title, a skill dropdown, a button named for triggering the skill and one named for finishing the
 * current interruption skill.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.MenuEntitySelected.TriggerInterruptionSkill
{
    public class CombatToolTriggerInterruptionSkillUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject      m_oUIRoot           = null;
        [SerializeField]
        private TextMeshProUGUI m_oTitle            = null;
        [SerializeField]
        private TMP_Dropdown    m_oSkillDropdown    = null;
        [SerializeField]
        private Button          m_oTriggerSkillButton = null;
        [SerializeField]
        private Button          m_oFinishCurrentInterruptionSkillButton = null;
    }
}
