/*
 * Met when the current act in progression save data equals the configured value, which is stored
 * in an eActs field.
 */
using UnityEngine;
using static SystemManager;

public class IsCurrentDifficultyCondition : Condition
{
    [SerializeField]
    private eActs m_eDifficulty;
    public override bool isMet(ICondition iC = null)
    {
        return m_eDifficulty == DataManager.SaveDataProgression.m_eCurrentAct;
    }

    public override object Clone()
    {
        var oReturn = new IsCurrentDifficultyCondition();
        oReturn.m_eDifficulty = m_eDifficulty;
        return oReturn;
    }
}
