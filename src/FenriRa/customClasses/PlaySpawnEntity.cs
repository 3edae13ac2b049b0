/*
 * Instantiates an entity as a child of the nearest GameEntity in this event's parents and records
 * that owner as its spawner. It then registers the entity as a zone, or as an actor on the owner's
 * team. Last, the owner is turned to face the crystal. play relies on initialize having set
 * m_oOwner.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class PlaySpawnEntity : TimedEvent
{
    public GameEntity m_oEntityToSpawn;
    private GameEntity m_oSpawnedEntity;
    private GameEntity m_oOwner;
  
    public override void initialize()
    {
        base.initialize();
        m_oOwner = Utils.getComponentInParents<GameEntity>(transform);
    }

    public override void play()
    {
        base.play();
        m_oSpawnedEntity = Instantiate(m_oEntityToSpawn, m_oOwner.transform).GetComponent<GameEntity>();
        m_oSpawnedEntity.m_oOwnerSpawner = m_oOwner;
        if (m_oSpawnedEntity.isZone())
        {
            StepSpawn.spawnedZone(m_oSpawnedEntity);
        }
        else
        {
            StateMachineSingleton<CombatManager>.Instance.addActor(m_oSpawnedEntity, m_oOwner.m_oCombat.m_oTeam);
        }
        GameUtils.setFacing(m_oOwner, StateMachineSingleton<CombatManager>.Instance.getCrystal().getPosition());
    }
}
