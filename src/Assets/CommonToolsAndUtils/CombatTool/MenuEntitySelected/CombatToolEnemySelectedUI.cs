/*
 * Stores the Inspector-set root GameObject and TextMeshPro title text of the selected-enemy menu.
 */
using TMPro;
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected
{
    public class CombatToolEnemySelectedUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject      m_oUIRoot           = null;
        [SerializeField]
        private TextMeshProUGUI m_oTitle            = null;
    }
}
