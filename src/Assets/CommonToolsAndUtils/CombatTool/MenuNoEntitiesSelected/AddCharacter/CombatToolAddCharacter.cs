/*
 * Keeps the add-character UI component and a state named for returning to the main menu idle
 * state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.MenuNoEntitiesSelected.AddCharacter
{
    public class CombatToolAddCharacter : Behavior
    {
        [SerializeField]
        private CombatToolAddCharacterUI m_oUI = null;
        [SerializeField]
        private State m_oMainMenuIdleState = null;
    }
}
