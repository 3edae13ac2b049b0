/*
 * Stores the Inspector-set widgets of the spawn-special-node menu: a root object, a node type
 * dropdown and a spawn button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Rift.MapScreenTool.MainMenu.MapScreenToolSpawnSpecialNode
{
    public class MapScreenToolSpawnSpecialNodeUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject  m_oUIRoot           = null;
        [SerializeField]
        private TMP_Dropdown    m_oNodeTypeDropdown = null;
        [SerializeField]
        private Button      m_oSpawnNodeButton  = null;
    }
}
