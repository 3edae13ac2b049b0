/*
 * Condition that resolves the GameEntity on or above its bound object, inactive ones included, and
 * also lets code set that entity directly.
 */
using UnityEngine;

[System.Serializable]
public abstract class GameEntityCondition : Condition, IEntityCondition
{
    protected GameEntity m_oEntity;

    public GameEntity Entity
    {
        get { return getGameEntity(); }
        set { m_oEntity = value; }
    }

    public override void initialize(GameObject _oGameObject)
    {
        base.initialize(_oGameObject);
        m_oEntity = _oGameObject == null ? null : _oGameObject.GetComponentInParent<GameEntity>(true);
    }

    public GameEntity getGameEntity()
    {
        // If the entity was never found or was set to null, it is looked up again from the stored
        // object.
        if (m_oEntity == null && m_oGameObject != null)
        {
            m_oEntity = m_oGameObject.GetComponentInParent<GameEntity>(true);
        }
        return m_oEntity;
    }
}
