/*
 * Tests whether an adventurer class is unlocked, using the same GameCommon call with true as its
 * second argument; m_bNegate inverts the result.
 */
using UnityEngine;

[System.Serializable]
public class IsClassUnlockedCondition : Condition
{
    [SerializeField]
    private eAdventurerClass m_eClass;
    [SerializeField]
    private bool m_bNegate;

    public eAdventurerClass AdventurerClass
    {
        get {
            return m_eClass;
        }
    }
    public bool IsNegate
    {
        get
        {
            return m_bNegate;
        }
    }

    public override bool isMet(ICondition iC = null)
    {
        // For example, with m_bNegate false and the class unlocked the test is true == true, so it
        // is met; with m_bNegate true it becomes false == true, so it is not.
        return (!m_bNegate) == SceneSingleton<GameCommon>.Instance.isClassUnlock(m_eClass, true);
    }

    public override object Clone()
    {
        var oReturn = new IsClassUnlockedCondition();
        oReturn.m_eClass = m_eClass;
        oReturn.m_bNegate = m_bNegate;
        return oReturn;
    }
}
