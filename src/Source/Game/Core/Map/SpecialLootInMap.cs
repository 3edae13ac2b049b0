/*
 * UI element for a special loot marker on the map; setUp assigns its sprite and prize type, which
 * getLootType reports later.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialLootInMap : MonoBehaviour
{
    [SerializeField] private Image m_oImage;

    [SerializeField] private eNodePrize m_eLootType;
    
    
    public void setUp(Sprite _oSprite, eNodePrize _eLootType)
    {
        m_oImage.sprite = _oSprite;
        m_eLootType = _eLootType;
    }

    public eNodePrize getLootType()
    {
        return m_eLootType;
    }
}
