/*
 * Keeps only the UI component of the selected-follower menu.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected
{
    public class CombatToolFollowerSelected : Behavior
    {
        [SerializeField]
        private CombatToolFollowerSelectedUI m_oUI = null;
    }
}
