/*
 * Returns the bark manager's hero at the 1-based inspector index, shifted to 0-based, so index 1
 * reads slot 0.
 */
using UnityEngine;

public class HeroByBarkIndexReference : IGameEntity
{
    [SerializeField][Range(1,10)] private int m_iIndex = 1;

    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { SceneSingleton<BarkManager>.Instance.getHeroByIndex(m_iIndex-1) };
    }
}
