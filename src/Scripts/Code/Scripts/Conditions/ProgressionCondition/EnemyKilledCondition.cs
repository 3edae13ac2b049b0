/*
 * Supplies a kill count of m_oEntity for comparison. Progression reads lifetime save data. Any
 * other type reads the run save data, and gives 0 when there is none.
 */
using UnityEngine;

public class EnemyKilledComparison : ValueComparison
{
    public enum Type
    {
        Progression,
        LastRun,
    }
	[SerializeField]
	private GameEntity m_oEntity;
	[SerializeField]
	private Type m_eLocationType;

    public override void initialize(GameObject _oGameObject)
    {
        base.initialize(_oGameObject);
        // initialize overwrites the serialized entity with the GameEntity on the given object, so
        // it must run before getRealValue.
        m_oEntity = _oGameObject.GetComponent<GameEntity>();
    }

    public override float getRealValue()
    {
        if(m_eLocationType == Type.Progression)
        {
            return DataManager.SaveDataProgression.getNumberOfEnemyKilled(m_oEntity, true);
        }
        
        if(DataManager.SaveDataRun != null)
        {
            return DataManager.SaveDataRun.getNumberOfEnemyKilled(m_oEntity);
        }
        
        return 0;
    }
}
