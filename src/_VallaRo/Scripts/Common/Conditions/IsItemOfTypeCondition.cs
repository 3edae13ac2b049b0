/*
 * Checks whether the Item component on the initialized object has the configured item type, which
 * defaults to Gold. initialize must run before isMet.
 */
using UnityEngine;
using static GameCommon;

public class IsItemOfTypeCondition : Condition
{
    [SerializeField]
    private emItem m_eItemType = emItem.Gold;

    private Item m_oItem;

    public override void initialize(GameObject _oGameObject)
    {
        // Only the object itself is searched, not its parents; the clone does not keep this cached
        // item.
        m_oItem = _oGameObject.GetComponent<Item>();
    }

    public override bool isMet(ICondition iC = null)
    {
        return m_oItem.m_iType == m_eItemType;
    }

    public override object Clone()
    {
        var oReturn = new IsItemOfTypeCondition();
        oReturn.m_eItemType = m_eItemType;
        return oReturn;
    }
}
