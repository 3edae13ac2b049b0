/*
 * Met when the run's current time of day is a flag contained in m_eTimeOfDay, which can combine
 * several times.
 */
using static SystemManager;

public class IsTypeOfDayCondition : GameEntityCondition
{
    public eTimeOfDay m_eTimeOfDay;

    public override bool isMet(ICondition iC = null)
    {
        // HasFlag needs every bit of the saved value to be set in m_eTimeOfDay; a combined field
        // such as Evening together with Night matches either one.
        return m_eTimeOfDay.HasFlag(DataManager.SaveDataRun.m_eTimeOfDay);
    }

    public override string getConditionText()
    {
        // Only a field equal to exactly Evening or exactly Night gives the night text; any other
        // value, combined flags included, gives the day text.
        if (m_eTimeOfDay == eTimeOfDay.Evening || m_eTimeOfDay == eTimeOfDay.Night)
        {
            return getConditionKeywordTranslation("night");
        }
        return getConditionKeywordTranslation("day");
    }

    public override object Clone()
    {
        var oReturn = new IsTypeOfDayCondition();
        oReturn.m_eTimeOfDay = m_eTimeOfDay;
        return oReturn;
    }
}
