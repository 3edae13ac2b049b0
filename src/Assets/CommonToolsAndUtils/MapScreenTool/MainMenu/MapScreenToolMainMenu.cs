/*
 * Keeps the map screen main menu's UI component, a FillInventory reference, and states named for
 * editing a node and spawning a special node.
 */
using UnityEngine;

namespace Rift.MapScreenTool.MainMenu
{
    public class MapScreenToolMainMenu : Behavior
    {
        [SerializeField]
        private MapScreenToolMainMenuUI m_oUI = null;
        [SerializeField]
        private FillInventory m_oFillInventory = null;

        [SerializeField]
        private State   m_oEditNodeState            = null;
        [SerializeField]
        private State   m_oSpawnSpecialNodeState    = null;
    }
}
