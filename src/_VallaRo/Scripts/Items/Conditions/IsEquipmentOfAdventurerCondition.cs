/*
 * Checks whether the Equipment component on the initialized object allows the configured
 * adventurer class. initialize must run before isMet.
 */
using UnityEngine;
using static GameCommon;

public class IsEquipmentOfAdventurerCondition : Condition
{

    [SerializeField]
    private eAdventurerClass m_eClass;

    private Equipment m_oEquipment;

    public override void initialize(GameObject _oGameObject)
    {
        m_oEquipment = _oGameObject.GetComponent<Equipment>();
    }

    public override bool isMet(ICondition iC = null)
    {
        // The restriction is treated as bit flags, so equipment allowing several classes matches
        // if it shares any class bit with m_eClass.
        return (m_oEquipment.m_iRestriction & m_eClass) != 0;
    }

    public override object Clone()
    {
        var oReturn = new IsEquipmentOfAdventurerCondition();
        oReturn.m_eClass = m_eClass;
        return oReturn;
    }
}
