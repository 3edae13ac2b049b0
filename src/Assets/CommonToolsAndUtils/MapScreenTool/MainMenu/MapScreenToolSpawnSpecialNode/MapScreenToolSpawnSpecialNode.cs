/*
 * Keeps the spawn-special-node UI component and a state named for going back, both set in the
 * Inspector.
 */
using UnityEngine;

namespace Rift.MapScreenTool.MainMenu.MapScreenToolSpawnSpecialNode
{
    public class MapScreenToolSpawnSpecialNode : Behavior
    {
        [SerializeField]
        private MapScreenToolSpawnSpecialNodeUI     m_oUI       = null;
        [SerializeField]
        private State                               m_oBackState = null;
    }
}
