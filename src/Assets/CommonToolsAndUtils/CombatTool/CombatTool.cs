/*
 * Holds a combat scene singleton's serialized references, all filled in through the Inspector.
 * These are a state machine with a no-selection state and a selected-entity state, a drag
 * behaviour, a UI root object and an instructions component. Unlike the other fields, the
 * instructions component starts as a new instance rather than null.
 */
namespace Rift.CombatTool
{
    using UnityEngine;
    using UnityEngine.UI;
    using Instructions;

    public class CombatTool : SceneSingleton<CombatTool>
    {
        [SerializeField]
        private StateMachine    m_oStateMachine              = null;
        [SerializeField]
        private State           m_oNoEntitiesSelectedState   = null;
        [SerializeField]
        private State           m_oEntitySelectedState       = null; // Base state for different types of selected entities, see `MenuEntitySelected`
        [SerializeField]
        private CombatToolDragEntity m_oDragEntityBehaviour  = null;

        [SerializeField]
        private GameObject              m_oUIRoot              = null;
        [SerializeField]
        private Instructions.Component  m_oInstructions        = new Instructions.Component();
    }
}
