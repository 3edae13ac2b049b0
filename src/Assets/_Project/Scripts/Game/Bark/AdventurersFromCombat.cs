/*
 * Collects the combat manager's allies, keeping only those whose hero is set.
 */
using System.Linq;
using UnityEngine;

public class AdventurersFromCombat : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return StateMachineSingleton<CombatManager>.Instance.getAllAllies().Where(oGameEntity => oGameEntity.m_oHero != null).ToArray();
    }
}
