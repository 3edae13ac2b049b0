/*
 * Keeps only the root GameObject of the no-selection menu UI.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuNoEntitiesSelected
{
    public class CombatToolNoEntitiesSelectedUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_oUIRoot = null;
    }
}
