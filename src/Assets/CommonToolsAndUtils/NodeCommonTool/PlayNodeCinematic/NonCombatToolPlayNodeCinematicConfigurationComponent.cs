/*
 * Exposes a scene's Inspector-set cinematics root GameObject through the getter-only
 * CinematicsRoot property.
 */
using UnityEngine;

namespace Rift.NodeCommonTool.PlayNodeCinematic
{
    public class NonCombatToolPlayNodeCinematicConfigurationComponent : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_oCinematicsRoot = null;
        public GameObject CinematicsRoot => m_oCinematicsRoot;
    }
}
