/*
 * Keeps, for a scene singleton, the map screen tool's UI root and an array of states named as
 * valid for opening it. It also keeps its state machine, main menu state and node-selection
 * Behavior.
 */
using UnityEngine;

namespace Rift.MapScreenTool
{
    public class MapScreenTool : SceneSingleton<MapScreenTool>
    {
        [SerializeField] private GameObject m_oUIRoot = null;
        [SerializeField] private State[] m_oValidStatesToOpen = null;
        
        [SerializeField] private StateMachine    m_oStateMachine        = null;
        [SerializeField] private State           m_oMainMenuState       = null;
        [SerializeField] private MainMenu.EditNode.MapScreenSelectNode m_oMapScreenSelectNode = null;
    }
}
