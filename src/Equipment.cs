/*
 * An item that carries a tier, a class restriction, a visual object and a list of modifiers.
 * SerializeReference lets that list hold different ImpassModifier subclasses. Its sprite is the
 * stored m_oSprite, returned as it is.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Equipment : Item
{
    public eEquipmentTier m_iTier;
    public eAdventurerClass m_iRestriction;

    public GameObject m_oVisual;

    [SerializeReference]
    public List<ImpassModifier> m_aoModifiers = new List<ImpassModifier>();


    public override Sprite getSprite()
    {
        return m_oSprite;
    }
}
