/*
 * Supplies the saved count of runs played since an adventurer was last unlocked.
 */
using UnityEngine;

public class RunsPlayedSinceLastAdventurerUnlockedComparison : ValueComparison
{
    public override float getRealValue()
    {
        return DataManager.SaveDataProgression.m_iRunsPlayedSinceLastAdventurerUnlocked;
    }
}
