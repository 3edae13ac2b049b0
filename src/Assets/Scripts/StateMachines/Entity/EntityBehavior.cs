/*
 * Base for entity state behaviours. Entity looks up the GameEntity on this object or a parent,
 * including inactive objects, and caches it after the first successful lookup.
 */
using UnityEngine;

public abstract class EntityBehavior : Behavior
{
    private GameEntity m_oEntity;

    protected GameEntity Entity
    {
        get { return getGameEntity(); }
    }

    private GameEntity getGameEntity()
    {
        if (m_oEntity == null)
            m_oEntity = GetComponentInParent<GameEntity>(true);

        return m_oEntity;
    }
}
