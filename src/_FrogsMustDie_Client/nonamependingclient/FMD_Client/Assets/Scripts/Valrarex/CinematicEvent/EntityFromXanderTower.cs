/*
 * Searches the entities currently shown on the hub screen for the one whose ID matches the
 * serialized reference entity. It returns that live instance alone, or an empty array when none
 * matches.
 */
using UnityEngine;

public class EntityFromXanderTower : IGameEntity
{
    [SerializeField] private GameEntity m_oEntity = null;

    public GameEntity[] getGameEntities()
    {
        foreach (GameEntity gAdventurer in SceneSingleton<GameCommon>.Instance.getHubScreenState().CurrentEntitiesShowed)
        {
            if (gAdventurer.ID == m_oEntity.ID)
            {
                return new GameEntity[] { gAdventurer };
            }
        }

        return new GameEntity[0];
    }
}
