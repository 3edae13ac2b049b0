/*
 * Keeps the change-scene UI component and a state named for returning to the main menu idle state.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuNoEntitiesSelected.ChangeScene
{
    public class CombatToolChangeScene : Behavior
    {
        [SerializeField]
        private CombatToolChangeSceneUI m_oUI = null;
        [SerializeField]
        private State m_oMainMenuIdleState = null;
    }
}
