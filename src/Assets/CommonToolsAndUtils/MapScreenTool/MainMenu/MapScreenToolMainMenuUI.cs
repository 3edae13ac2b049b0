/*
 * Keeps only the root GameObject of the map screen main menu UI.
 */
using UnityEngine;

namespace Rift.MapScreenTool.MainMenu
{
    public class MapScreenToolMainMenuUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_oUIRoot = null;
    }
}
