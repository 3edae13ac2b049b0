/*
 * Drives team 0 as a behavior. activate creates one PathfindingMove per member, aimed at that
 * member's current position, then moves the team's entity parent to the main SubScene's human team
 * spawn point. update advances the unfinished moves each frame and marks the behavior finished
 * once all of them report done.
 */
using System.Linq;
using UnityEngine;

public class MovePartyToStartingZone : Behavior
{
    [SerializeField] private Transform m_oInitialPosition = null;
    [SerializeField] PathfindingMove[] m_aoPathfindingMove;
    [SerializeField] private bool m_bMoveCrystal = default;

    public override void activate()
    {
        base.activate();

        GameEntity[] aoEntities = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers().ToArray();

        // The crystal is skipped unless m_bMoveCrystal is set, making the array one shorter than
        // the team. For example, four members including the crystal give three moves.
        int iEntitiesCount = m_bMoveCrystal ? aoEntities.Length : aoEntities.Length - 1;
        m_aoPathfindingMove = new PathfindingMove[iEntitiesCount];

        int iCurrentIndex = 0;
        // A SubScene flagged as main must exist, inactive ones included, or First throws.
        SubScene oSubscene = FindObjectsByType<SubScene>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Where(oScene => oScene.m_bMainSubScene == true)
            .First();

        for (int i = 0; i < aoEntities.Length; i++)
        {
            GameEntity oEntity = aoEntities[i];
            if (oEntity.isCrystal() && !m_bMoveCrystal)
            {
                continue;
            }

            // Targets are read before the parent is moved below, so the paths use the positions
            // from before the move.
            m_aoPathfindingMove[iCurrentIndex] = new PathfindingMove(oEntity, oEntity.getPosition(false),
                                                                     oEntity.m_oPathfinding.getSpeed());
            iCurrentIndex++;
        }

        StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].m_oEntitiesParent.transform.position = oSubscene.m_oHumanTeamSpawnPointGeneric.position;
    }

    public override void update()
    {
        base.update();

        for (int i = 0; i < m_aoPathfindingMove.Length; i++)
        {
            if (!m_aoPathfindingMove[i].IsFinished())
            {
                m_aoPathfindingMove[i].moveWithPathfinding();
            }
        }

        if (areAllPathfindingFinished())
        {
            m_bFinished = true;
        }
    }

    /// <summary>
    /// Returns true for an empty array, so a behavior with no moves finishes on its first update.
    /// </summary>
    private bool areAllPathfindingFinished()
    {
        for(int i = 0; i < m_aoPathfindingMove.Length; i++)
        {
            if (!m_aoPathfindingMove[i].IsFinished())
            {
                return false;
            }
        }

        return true;
    }
}
