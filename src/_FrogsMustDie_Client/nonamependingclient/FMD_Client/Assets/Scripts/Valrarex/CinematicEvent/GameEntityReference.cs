/*
 * Wraps one entity, set in the inspector or through the constructor, and returns it as a
 * one-element array.
 */
using UnityEngine;

[System.Serializable]
public class GameEntityReference : IGameEntity
{
    [SerializeField] private GameEntity m_oEntity = null;

    public GameEntityReference() { }

    public GameEntityReference(GameEntity _oE)
    {
        m_oEntity = _oE;
    }

    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { m_oEntity };
    }
}
