/*
 * Stores the Inspector-set array of CombatToolTabElement entries that make up one tab group.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.Utils
{
    public class CombatToolTab : MonoBehaviour
    {
        [SerializeField] private CombatToolTabElement[] m_oElements;
    }
}
