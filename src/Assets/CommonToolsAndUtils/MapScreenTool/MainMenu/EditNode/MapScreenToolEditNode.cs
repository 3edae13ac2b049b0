/*
 * Keeps the edit-node UI component, the node selection marker and a state named for going back,
 * all set in the Inspector.
 */
using UnityEngine;

namespace Rift.MapScreenTool.MainMenu.EditNode
{
    public class MapScreenToolEditNode : Behavior
    {
        [SerializeField]
        private MapScreenToolEditNodeUI m_oUI = null;
        [SerializeField]
        private MapScreenNodeSelectionMarker m_oSelectionMarker = null;
        [SerializeField]
        private State m_oBackState = null;
    }
}
