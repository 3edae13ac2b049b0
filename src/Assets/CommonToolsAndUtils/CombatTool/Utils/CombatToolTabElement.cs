/*
 * Stores one tab element's Inspector-set button and background image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.Utils
{
    public class CombatToolTabElement : MonoBehaviour
    {
        [SerializeField] private Button m_oButton;
        [SerializeField] private Image  m_oBackground;
    }
}
