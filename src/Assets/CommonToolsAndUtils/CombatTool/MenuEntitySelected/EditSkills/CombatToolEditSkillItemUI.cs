/*
 * Stores the Inspector-set widgets of one skill row: its root object, a remove button, a rarity
 * dropdown and the skill name text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Rift.CombatTool.MenuEntitySelected.EditSkills
{
    public class CombatToolEditSkillItemUI : MonoBehaviour
    {
        [SerializeField] private GameObject     m_oUIRoot;
        [SerializeField] private Button         m_oRemoveButton;
        [SerializeField] private TMP_Dropdown   m_oRarityDropdown;
        [SerializeField] private TextMeshProUGUI m_oSkillName;
    }
}
