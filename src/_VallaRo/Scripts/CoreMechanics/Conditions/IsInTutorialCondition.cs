/*
 * Compares whether TutorialManager finds a tutorial in save data with the inverse of m_bNegate.
 */
using UnityEngine;

public class IsInTutorialCondition : Condition
{
    [SerializeField]
    private bool m_bNegate;

    public override bool isMet(ICondition iC = null)
    {
        // With m_bNegate false the condition needs the tutorial to be present; with m_bNegate true
        // it needs it to be absent.
        return SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData() == !m_bNegate;
    }

    public override object Clone()
    {
        var oReturn = new IsInTutorialCondition();
        oReturn.m_bNegate = m_bNegate;
        return oReturn;
    }
}
