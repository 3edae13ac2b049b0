/*
 * Holds one public flag, m_bIsNegative, and has no behaviour.
 */
using UnityEngine;

public class BoundModifiersCrystalPopup : MonoBehaviour
{
    public bool m_bIsNegative;
}
