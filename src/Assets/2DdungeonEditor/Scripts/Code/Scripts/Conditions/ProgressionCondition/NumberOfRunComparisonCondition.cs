/*
 * Feeds the saved total of runs played into a ValueComparison; Clone returns a shallow member
 * copy.
 */
using UnityEngine;

public class NumberOfRunComparisonCondition : ValueComparison
{
    public override float getRealValue()
    {
        return DataManager.SaveDataProgression.m_iRunsPlayed;
    }

    public override object Clone()
    {
        return MemberwiseClone();
    }
}
