/*
 * Met when any item in GameCommon's inventory has the same ID as the serialized item.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsItemInInventory : Condition
{
    [SerializeField]
    private Item m_oItem;
    public override bool isMet(ICondition iC = null)
    {
        List<Item> arrItems = SceneSingleton<GameCommon>.Instance.getInventory();
        for (int i = 0; i < arrItems.Count; i++) {
            // Matching is by ID, not by reference, so any copy of the item with the same ID
            // counts.
            if (arrItems[i].ID == m_oItem.ID) {
                return true;
            }
        }
        return false;
    }

    public override object Clone()
    {
        // This relies on base.Clone returning an IsItemInInventory; otherwise the cast throws
        // InvalidCastException.
        var oReturn = (IsItemInInventory)base.Clone();
        oReturn.m_oItem = m_oItem;
        return oReturn;
    }
}
