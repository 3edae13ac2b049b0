/*
 * Defines MapScreenSelectNode, which keeps a UI root object, a direct reference to the edit-node
 * Behavior and a back state.
 */
using UnityEngine;

namespace Rift.MapScreenTool.MainMenu.EditNode
{
    public class MapScreenSelectNode : Behavior
    {
        [SerializeField]
        private GameObject              m_oUIRoot       = null;
        [SerializeField]
        private MapScreenToolEditNode   m_oEditNode     = null;
        [SerializeField]
        private State                   m_oBackState    = null;
    }
}
