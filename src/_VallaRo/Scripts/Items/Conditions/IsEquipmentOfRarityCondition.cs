/*
 * Checks whether the Equipment component on the initialized object has exactly the configured
 * tier, which defaults to Common.
 */
using UnityEngine;
using static GameCommon;
using static StateMachine;

public class IsEquipmentOfRarityCondition : Condition
{
    [SerializeField]
    private eEquipmentTier m_eTier = eEquipmentTier.Common;

    private Equipment m_oEquipment;

    public override void initialize(GameObject _oGameObject)
    {
        // Only the object itself is searched; the clone copies the tier but not this cached
        // equipment, so it must be initialized again.
        m_oEquipment = _oGameObject.GetComponent<Equipment>();
    }

    public override bool isMet(ICondition iC = null)
    {
        return m_eTier == m_oEquipment.m_iTier;
    }

    public override object Clone()
    {
        var oReturn = new IsEquipmentOfRarityCondition();
        oReturn.m_eTier = m_eTier;
        return oReturn;
    }
}
