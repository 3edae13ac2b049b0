/*
 * A timed event that caches the nearest parent GameEntity during initialize.
 */
using UnityEngine;

public class EntityEvent : TimedEvent
{
    [System.NonSerialized]
    public GameEntity m_oEntity;

    public override void initialize()
    {
        base.initialize();
        m_oEntity = GetComponentInParent<GameEntity>();
    }
}
