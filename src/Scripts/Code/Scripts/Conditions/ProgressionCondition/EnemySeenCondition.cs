/// <summary>
/// Reports whether m_oEntity has been seen. Progression reads progression save data, and LastRun
/// and CurrentRun both read the same run save data.
/// </summary>
public class EnemySeenComparison : Condition
{
    public enum Type
    {
        Progression,
        LastRun,
        CurrentRun
    }
    [UnityEngine.SerializeField]
	private GameEntity m_oEntity;
    [UnityEngine.SerializeField]
    private Type m_eType;

    public override bool isMet(ICondition iC = null)
    {
        if (m_eType == Type.Progression)
        {
            return DataManager.SaveDataProgression.hasEntityBeenSeen(m_oEntity, true);
        }
        else
        {
            return DataManager.SaveDataRun.hasEntityBeenSeen(m_oEntity);
        }
    }
}
