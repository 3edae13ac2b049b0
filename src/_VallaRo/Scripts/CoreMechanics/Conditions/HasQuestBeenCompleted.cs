/*
 * Counts how often a quest was completed, either in progression save data or in run save data, and
 * is met when that count is above zero.
 */
using UnityEngine;
using static SystemManager;

public class HasQuestBeenCompleted : Condition
{
    [SerializeField]
    private QuestSO m_oQuest;
    [SerializeField]
    private eSaveType m_eCountGroup;
    [SerializeField]
    private bool m_bIgnoreCurrentRunCount;
    public override bool isMet(ICondition iC = null)
    {
        var iCompleted = 0;
        if (m_eCountGroup == eSaveType.Progression)
        {
            // m_bIgnoreCurrentRunCount is passed only on this branch; the run save count has no
            // such option.
            iCompleted = DataManager.SaveDataProgression.getNumberOfQuestCompleted(m_oQuest, m_bIgnoreCurrentRunCount);
        }
        else
        {
            iCompleted = DataManager.SaveDataRun.getNumberOfQuestCompleted(m_oQuest);
        }
        // Any completion counts; for example, a count of 1 is met and a count of 0 is not.
        return iCompleted > 0;
    }
}
