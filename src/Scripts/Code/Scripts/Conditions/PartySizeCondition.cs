/// <summary>
/// Checks the run's party size against optional bounds. Each enabled bound is inclusive, so with a
/// minimum of 2 and a maximum of 4, parties of 2 to 4 pass. With neither flag set, the check always
/// passes.
/// </summary>
public class PartySizeCondition : Condition
{
	public bool m_bMinSize;
	public int m_iMinSize;
	public bool m_bMaxSize;
	public int m_iMaxSize;

	public override bool isMet(ICondition iC = null)
	{
		bool bMet = true;
		if (m_bMinSize)
		{
			bMet = bMet && !(DataManager.SaveDataRun.m_aoCharacters.Count < m_iMinSize);
		}
		if (m_bMaxSize)
		{
			bMet = bMet && !(DataManager.SaveDataRun.m_aoCharacters.Count > m_iMaxSize);
		}
		return bMet;
	}

	public override object Clone()
    {
        return new PartySizeCondition()
        {
			m_bMinSize = m_bMinSize,
			m_iMinSize = m_iMinSize,
			m_bMaxSize = m_bMaxSize,
			m_iMaxSize = m_iMaxSize,
        };
    }
}
