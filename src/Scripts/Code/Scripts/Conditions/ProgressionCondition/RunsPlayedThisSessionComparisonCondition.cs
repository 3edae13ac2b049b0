/// <summary>
/// Feeds the session's run count, read from the gameplay manager instead of save data, into a
/// ValueComparison; Clone makes a shallow copy.
/// </summary>
public class RunsPlayedThisSessionComparisonCondition : ValueComparison
{
    public override float getRealValue()
    {
        return SceneSingleton<GameplayManager>.Instance.m_iRunsPlayedInThisSession;
    }

    public override object Clone()
    {
        return MemberwiseClone();
    }
}
