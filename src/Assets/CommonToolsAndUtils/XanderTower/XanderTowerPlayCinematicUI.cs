/*
 * Stores the Inspector-set widgets of the Xander tower cinematic menu: a root object, plus a
 * dropdown and a play button for each of the Xander and post-Xander cinematics.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.XanderTowerTool.PlayCinematic
{
    public class XanderTowerPlayCinematicUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject      m_oUIRoot                   = null;
        [SerializeField]
        private TMP_Dropdown    m_oXanderCinematicsDropdown = null;
        [SerializeField]
        private TMP_Dropdown    m_oPostXanderCinematicsDropdown = null;
        [SerializeField]
        private Button          m_oPlayXanderCinematicButton = null;
        [SerializeField]
        private Button          m_oPlayPostXanderCinematicButton = null;
    }
}
