/*
 * Picks one random entity from those shown on the hub screen, after dropping entries that have no
 * hero component, and returns it as a one-element array.
 */
using System.Linq;

public class RandomAdventurerFromXanderTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        System.Collections.Generic.List<GameEntity> aoAdventurers = SceneSingleton<GameCommon>.Instance.getHubScreenState().CurrentEntitiesShowed.ToList();

        int i = 0;
        // Removes in place, advancing the index only past kept entries.
        while (i < aoAdventurers.Count)
        {
            if (aoAdventurers[i].m_oHero == null)
            {
                aoAdventurers.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        return new GameEntity[] { RandomUtils.getRandomElement(aoAdventurers, "NODE", "[RandomAdventurerFromXanderTower] Select adventurer") };
    }
}
