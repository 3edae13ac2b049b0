/// <summary>
/// Feeds the saved count of runs played since Karantos was first defeated into a ValueComparison;
/// Clone makes a shallow copy.
/// </summary>
public class RunsPlayedSinceKarantosKilledFirstTimeComparisonCondition : ValueComparison
{
	public override float getRealValue()
    {
        return DataManager.SaveDataProgression.m_iRunsPlayedSinceKarantosDefeatedFirstTime;
    }

	public override object Clone()
    {
        return MemberwiseClone();
    }
}
