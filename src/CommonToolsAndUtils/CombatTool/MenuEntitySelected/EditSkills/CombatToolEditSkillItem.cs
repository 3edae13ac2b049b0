/*
 * Plain class, not a component, wrapping one skill row's UI component; Serializable lets Unity
 * store it as a field value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.MenuEntitySelected.EditSkills
{
    [System.Serializable]
    public class CombatToolEditSkillItem
    {
        [SerializeField] private CombatToolEditSkillItemUI m_oUI;
    }
}
