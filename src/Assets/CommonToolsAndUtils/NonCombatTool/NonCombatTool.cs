/*
 * Keeps, for a scene singleton, the non-combat tool's UI root object, its state machine and its
 * main menu state.
 */
using UnityEngine;

namespace Rift.NonCombatTool
{
    public class NonCombatTool : SceneSingleton<NonCombatTool>
    {
        [SerializeField] private GameObject m_oUIRoot = null;
        
        [SerializeField]
        private StateMachine    m_oStateMachine             = null;
        [SerializeField]
        private State           m_oMainMenuState            = null;
    }
}
