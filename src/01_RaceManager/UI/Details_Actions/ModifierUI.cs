/*
 * Holds the two text fields that show a modifier's description and its remaining turns.
 */
using TMPro;
using UnityEngine;

public class ModifierDataUI : MonoBehaviour {
    public TextMeshProUGUI m_oModifierDescription;
    public TextMeshProUGUI m_oModifierTurns;
}
