/*
 * Resolves a serialized entity to the live entity with the same ID, searching combat entities
 * first and NPCs second.
 */
using UnityEngine;

public class GameEntityFromPrefab : IGameEntity
{
    [SerializeField] private GameEntity m_oEntity = null;

    public GameEntity[] getGameEntities()
    {
        // Check combat entities
        GameEntity[] aoEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities().ToArray();
        for (int i = 0; i < aoEntities.Length; i++)
        {
            GameEntity gEntity = aoEntities[i];
            // The first ID match wins, so a combat entity is returned before an NPC with the same
            // ID.
            if (gEntity.ID == m_oEntity.ID)
            {
                return new GameEntity[] { gEntity };
            }
        }

        // Check npcs
        System.Collections.Generic.IEnumerable<GameEntity> aoNPCs = StateMachineSingleton<CombatManager>.Instance.getNPCs();
        foreach (GameEntity gEntity in aoNPCs)
        {
            if (gEntity.ID == m_oEntity.ID)
            {
                return new GameEntity[] { gEntity };
            }
        }

        // When neither set has a match, the result is null rather than an empty array.
        return null;
    }
}
