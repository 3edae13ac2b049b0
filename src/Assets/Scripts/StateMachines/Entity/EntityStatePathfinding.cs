/*
 * Moves an entity along a planned path. planMove must supply the path before activate runs.
 * activate records the destination on the navmesh, starts the start timeline, reads speed and
 * distance per AP, computes the AP cost and asks the team to recompute pathfindings while that
 * cost is marked as pending. After the start timeline ends, each update advances the path by speed
 * times frame time, updates facing, position, covers, zones and triggers, and spends action
 * points. On arrival the end timeline plays, then the entity goes idle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class EntityStatePathfinding : EntityBehavior
{
    private PathInterpolator m_oPathInterpolator;
    private bool m_bFinishedMovement;
    private bool m_bAnimationDone;
    private float m_fSpeed;

    private float m_fEntityDistancePerAP;
    private int m_iAPsConsumed;
    private int m_iAPsToConsume;

    private EPathfinding m_oPathfinding;

    public override void activate()
    {
        base.activate();

        m_oPathfinding = Entity.m_oPathfinding;

        Entity.m_oSelectable?.enableCursorTarget(false);
        m_oPathfinding.m_bMovingByPathfinding = true;
        m_bFinishedMovement = false;
        m_bAnimationDone = false;

        // The navmesh position is set to the final path point before any movement happens.
        Entity.m_oCombat.setNavmeshPosition(m_oPathInterpolator.GetPath().Last(), false, true);

        if (m_oPathfinding.m_oStartPathfndingTimeline != null)
            m_oPathfinding.m_oStartPathfndingTimeline.activate(true);

        m_fSpeed = Entity.m_oPathfinding.getSpeed();
        m_fEntityDistancePerAP = Entity.m_oPathfinding.getDistancePerAP();
        m_iAPsToConsume = GameUtils.getPathInterpolatorCostInt(m_oPathInterpolator, Entity.m_oPathfinding.getDistancePerAP(), false, StateMachineSingleton<CombatManager>.Instance.m_fCourtesyDistance);
        m_iAPsConsumed = 0;

        // The guard is disposed at the end of the block, so the pending cost is marked only around
        // requestPathfindings.
        using(ECombat.ActionPointsAboutToBeCosumedGuard oGuard = Entity.m_oCombat.setPointsAboutToBeCosumed(m_iAPsToConsume))
        {
            Entity.getTeam().requestPathfindings();
        }
    }

    public override void update()
    {
        base.update();

        if (m_bFinishedMovement)
        {
            if (GameUtils.updateAndCheckTimelineStateFinished(m_oPathfinding.m_oEndPathfndingTimeline))
            {
                Entity.m_oMachine.toIdle();

                if (Entity.isControlled())
                    Entity.resetControl(false);
            }
        }
        else
        {
            if (GameUtils.updateAndCheckTimelineStateFinished(m_oPathfinding.m_oStartPathfndingTimeline))
            {
                if (!m_bAnimationDone && !Entity.m_oPathfinding.m_bDontPlayMoveAnimation)
                {
                    m_bAnimationDone = true;
                    Entity.m_oVisual.playAnimation(Entity.m_oVisual.m_sAnimationPathfinding);
                    Entity.m_oPathfinding.playFootstepLoop();
                }

                Vector2 vPrev = m_oPathInterpolator.position;
                m_oPathInterpolator.distance += m_fSpeed * Time.deltaTime;
                Vector2 vLerp = m_oPathInterpolator.position;
                Entity.m_vFacingTo = vLerp;

                GameUtils.setCalculatedFacing(Entity);
                // The entity counts as arrived when less than 0.0001 of the path remains;
                // setPosition and the trigger checks also receive this flag.
                bool bArrived = m_oPathInterpolator.remainingDistance < 0.0001f;
                Entity.setPosition(vLerp, bArrived);

                // One AP is spent each time the travelled distance enters a new AP-sized segment,
                // up to the computed cost. With 2 units per AP and a cost of 3, points are spent
                // at distances 0, 2 and 4.
                if (Mathf.Floor(m_oPathInterpolator.distance / m_fEntityDistancePerAP) == m_iAPsConsumed && m_iAPsToConsume > m_iAPsConsumed)
                {
                    m_iAPsConsumed++;
                    Entity.m_oCombat.consumeAP(false, 1, 0, true);
                }


                // Covers, zones, triggers crossed between the previous and new positions, and UI
                // positions are refreshed on every frame of movement.
                StateMachineSingleton<CombatManager>.Instance.reCalculateCovers(false);
                SceneSingleton<ZoneManager>.Instance.checkZonesPropagating(Entity, false);
                GameUtils.checkTriggersOrZonesNew(Entity, vPrev, vLerp, false, bArrived);
                SceneSingleton<UIPositionerManager>.Instance.needsToRecalculatePositions();

                m_bFinishedMovement = bArrived;
              if (m_bFinishedMovement && m_oPathfinding.m_oEndPathfndingTimeline != null)
                    m_oPathfinding.m_oEndPathfndingTimeline.activate(true);
            }
        }
    }

    /// <summary>
    /// Builds a new interpolator from the waypoints and starts it at distance zero.
    /// </summary>
    public void planMove(List<Vector2> _avPath)
    {
        m_oPathInterpolator = new PathInterpolator();
        m_oPathInterpolator.SetPath(_avPath);
        m_oPathInterpolator.distance = 0;
    }

    /// <summary>
    /// Uses the given interpolator as it is, keeping its current distance.
    /// </summary>
    public void planMove(PathInterpolator _oPathInterpolator)
    {
        m_oPathInterpolator = _oPathInterpolator;
    }

    /// <summary>
    /// Restores cursor targeting and the idle animation, removes the Concealed status and cancels
    /// the pathfinding manager.
    /// </summary>
    public override void deactivate()
    {
        base.deactivate();
        m_oPathfinding.m_bMovingByPathfinding = false;
        Entity.m_oSelectable?.enableCursorTarget(true);
        Entity.m_oVisual.playAnimationIdle();
        Entity.m_oModifiers.deleteStatus(eStatus.Concealed, false, true);

        SceneSingleton<PathfindingManager>.Instance.cancel();
    }
}
