/*
 * Keeps, for a scene singleton, the Xander tower tool's UI root and an array of states named as
 * valid for opening it. It also keeps its state machine with idle and play-cinematic states, and a
 * PlayCinematicManager.
 */
using UnityEngine;

namespace Rift.XanderTowerTool
{
    public class XanderTowerTool : SceneSingleton<XanderTowerTool>
    {
        [SerializeField] private GameObject m_oUIRoot = null;
        [SerializeField] private State[] m_oValidStatesToOpen = null;
        
        [SerializeField]
        private StateMachine    m_oStateMachine            = null;
        [SerializeField]
        private State           m_oIdleState               = null;
        [SerializeField]
        private State           m_oPlayCinematicState      = null;
        [SerializeField]
        private Utils.PlayCinematicManager m_oPlayCinematicManager = null;
    }
}
