/*
 * Keeps the non-combat main menu's UI component and a state named for playing a node cinematic.
 */
using UnityEngine;

namespace Rift.NonCombatTool.MainMenu
{
    public class NonCombatToolMainMenu : Behavior
    {
        [SerializeField]
        private NonCombatToolMainMenuUI m_oUI   = null;
        [SerializeField]
        private State                   m_oNonCombatToolPlayNodeCinematicState = null;
    }
}
