/*
 * Keeps the Xander tower cinematic menu's UI component and two PlayInGameCinematicState
 * references. It also holds runtime arrays of Xander and post-Xander cinematics, with a selected
 * index for each.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rift.XanderTowerTool.PlayCinematic
{
    public class XanderTowerPlayCinematic : Behavior
    {
        [SerializeField]
        private XanderTowerPlayCinematicUI m_oUI = null;
        [SerializeField]
        private PlayInGameCinematicState m_oXanderCienamtics = null;
        [SerializeField]
        private PlayInGameCinematicState m_oPostXanderCienamtics = null;
        /// <summary>
        /// Not serialized, so these arrays start null and the two indices start at 0 until code
        /// fills them.
        /// </summary>
        private InGameCinematic[] m_aoXanderCinematics = null;
        private InGameCinematic[] m_aoPostXanderCinematics = null;

        private int m_iSelectedXanderCinematicIndex = 0;
        private int m_iSelectedPostXanderCinematicIndex = 0;
    }
}
