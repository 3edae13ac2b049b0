/*
 * Holds one rarity variant's references: action point containers, cooldown turns text and shortcut
 * number text.
 */
using TMPro;
using UnityEngine;

public class ActionUIRarity : MonoBehaviour
{
    [Header("Action Points")]
    public Transform m_oActionPointContainer;
    public Transform m_oSwiftActionPointContainer;

    [Header("Other")]
    public TextMeshProUGUI m_oCooldownTurns;
    public TextMeshProUGUI m_oShortcutNumber;
    public GameObject m_oShortcutNumberParent;
}
