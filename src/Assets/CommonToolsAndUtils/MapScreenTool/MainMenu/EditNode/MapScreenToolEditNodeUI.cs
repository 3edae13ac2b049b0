/*
 * Stores the Inspector-set widgets of the edit-node menu: a root object, dropdowns for biome and
 * scene, and a button named for changing scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.MapScreenTool.MainMenu.EditNode
{
    public class MapScreenToolEditNodeUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject      m_oUIRoot           = null;
        [SerializeField]
        private TMP_Dropdown    m_oBiomeDropdown    = null;
        [SerializeField]
        private TMP_Dropdown    m_oScenesDropdown   = null;
        [SerializeField]
        private Button          m_oChangeSceneButton = null;
    }
}
