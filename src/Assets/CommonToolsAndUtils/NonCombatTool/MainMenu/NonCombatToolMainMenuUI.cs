/*
 * Keeps only the root GameObject of the non-combat main menu UI.
 */
using UnityEngine;

namespace Rift.NonCombatTool.MainMenu
{
    public class NonCombatToolMainMenuUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_oUIRoot = null;
    }
}
