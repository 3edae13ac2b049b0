/*
 * Spawns a standalone entity from a prefab at a reference position and snaps it onto the navmesh
 * unless m_bDontCheckNavmesh is set. It then refreshes the entity once and registers it with the
 * combat manager through addOther rather than as an actor. Through IGameEntity it exposes the
 * spawned instance, or the prefab while play has not yet run.
 */
using UnityEngine;

public class PlaySpawnCinematicEntity : TimedEvent, IGameEntity
{
    [SerializeField] private GameEntity m_oPrefab;
    [SerializeField] private ReferencePosition m_oPosition;
    [SerializeField] private bool m_bActive = true;
    [SerializeField] private bool m_bSetY;
    [SerializeField] private bool m_bDontCheckNavmesh;

    private GameEntity m_oSpawnedObject;
    public override void play()
    {
        base.play();
        m_oSpawnedObject = Instantiate(m_oPrefab);
        m_oSpawnedObject.initializeEntity(null, null);
        m_oSpawnedObject.setPosition(m_oPosition.getPosition().xz());
        if (!m_bDontCheckNavmesh)
            GameUtils.setPositionInNavMesh(m_oSpawnedObject, 10f);
        m_oSpawnedObject.update();
        m_oSpawnedObject.updateAnimationsAndUI();
        m_oSpawnedObject.showHideOnDeathObject(false);

        m_oSpawnedObject.m_oSelectable.showMarkers(false);
        StateMachineSingleton<CombatManager>.Instance.addOther(m_oSpawnedObject);
        // Deactivation comes after registration, so the entity is still added to the combat
        // manager while hidden.
        if (!m_bActive)
            m_oSpawnedObject.gameObject.SetActive(false);
        // Height is set last, after the navmesh snap, so it overrides the snapped Y. It uses the
        // reference height when m_bSetY is set and 0 otherwise.
        Utils.setPositionY(m_oSpawnedObject.transform, m_bSetY ? m_oPosition.getPosition().y : 0);
    }
    public GameEntity[] getGameEntities()
    {
        // Returns a one-element array whose single element is the instance once spawned and the
        // prefab before that.
        return new GameEntity[] { m_oSpawnedObject != null ? m_oSpawnedObject : m_oPrefab };
    }
}
