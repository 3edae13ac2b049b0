using UnityEngine;

//class for the pick button of store items
public class PickStoreItem : PickButton
{
    public override void mouseClick()
    {
        if (Store.m_oCurrent != null)
        {
            Store.m_oCurrent.clickButton(m_oItemVisual as StoreItemVisual);
        }
    }
}
