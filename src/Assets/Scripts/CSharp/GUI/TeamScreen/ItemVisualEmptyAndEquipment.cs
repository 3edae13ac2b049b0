/*
 * Holds two inspector-assigned references, an ItemVisual and a separate GameObject, with no
 * behaviour.
 */
using UnityEngine;

public class ItemVisualEmptyAndEquipment : MonoBehaviour
{
    public ItemVisual m_oItemVisual;
    public GameObject m_oItemVisualEmpty;
}
