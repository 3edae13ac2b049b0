/*
 * Checks the number of characters in the run's saved party against a minimum.
 */
using UnityEngine;

public class MinimumPartySizeCondition : Condition
{
    public int m_iMinSize;

    public override bool isMet(ICondition iC = null)
    {
        // m_iMinSize counts beyond one character, so an m_iMinSize of 2 needs at least 3 saved
        // characters.
        return SystemManager.DataManager.SaveDataRun.m_aoCharacters.Count >= m_iMinSize + 1;
    }

    public override object Clone()
    {
        var oReturn = new MinimumPartySizeCondition();
        oReturn.m_iMinSize = m_iMinSize;
        return oReturn;
    }
}
