/*
 * Keeps the no-selection menu's UI component, the add-character Behavior referenced directly
 * rather than through a State, and states named for changing scene and playing a node cinematic.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuNoEntitiesSelected
{
    public class CombatToolNoEntitiesSelected : Behavior
    {
        [SerializeField]
        private CombatToolNoEntitiesSelectedUI m_oUI = null;
        [SerializeField]
        private AddCharacter.CombatToolAddCharacter m_oAddCharacterToPlayerPartyBehaviour = null;
        [SerializeField]
        private State m_oChangeSceneState = null;
        [SerializeField]
        private State m_oPlayNodeCinematicState = null;
    }
}
