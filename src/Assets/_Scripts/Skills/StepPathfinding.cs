/*
 * Moves a skill's performer along a path over many update calls: away from the first target entity
 * or up to it, or to a cursor position. calculateStep builds a PathInterpolator, and preview draws
 * it with a pooled UI line and circle. doStep recomputes the path and commits its end point.
 * update first waits for the optional start timeline, then advances the interpolator each frame,
 * then runs the optional end timeline before marking the step finished. The performer's navmesh
 * obstacle is disabled while it is chosen as performer and is re-enabled when it starts moving or
 * is cleaned up.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepPathfinding : Step
{
    /// <summary>
    /// Optional; after the path ends, the step finishes once this timeline has no timed events
    /// left, or at once if it is null.
    /// </summary>
    public State m_oEndTimeline;

    [Header("Params")]
    public bool m_bDontFace;
    public bool m_bFlee;
    /// <summary>
    /// Used only in flee mode, as the length of the flee vector measured from the performer.
    /// </summary>
    public float m_fDistance;

    /// <summary>
    /// Added to the performer's sampled speed on every movement frame.
    /// </summary>
    public float m_fExtraVelocity;

    [Header("Targets")]
    public string m_sPerformer = "self";

    public string m_sTarget = "t1";
    /// <summary>
    /// In flee mode, true moves away from the first target and false moves toward it, over the same
    /// distance.
    /// </summary>
    public bool m_bFromTargetPosition = true;
    List<Vector2> m_avPath = new List<Vector2>();

    Target m_oTarget;
    private PathInterpolator m_oPathInterpolator;
    private bool m_bReachedEndPath;
    /// <summary>
    /// Reset by activate and set by doStep, so update calls doStep once per activation.
    /// </summary>
    bool m_bStartMoving = false;

    float m_fPerformerVelocity;

    PathLine m_oUIPathLinePool;
    UICircle m_oUICirclePool;

    public override void activate()
    {
        m_bStartMoving = false;
        m_bReachedEndPath = false;

        base.activate();
    }

    public override bool checkIfStepValid()
    {
        // If either is unresolved, calculateStep and preview do nothing and update marks the step
        // finished.
        return m_oPerformer != null && m_oTarget != null;
    }

    public override void checkStrings()
    {
        base.checkStrings();
        // Only strings starting with 't', such as the default "t1", are resolved here; otherwise
        // m_oTarget keeps its current value.
        if (!Utils.isNullOrEmpty(m_sTarget) && m_sTarget[0] == 't')
        {
            m_oTarget = m_oSkill.getTarget(m_sTarget);
        }
    }

    public override void choosePerformer()
    {
        GameEntity ge;
        // A 't' name takes the first entity of that skill target; other names, such as the default
        // "self", go through GameUtils.parseEntity.
        if (m_sPerformer[0] == 't')
        {
            ge = m_oSkill.getTarget(m_sPerformer).getFirstTargetFromList();
        }
        else
        {
            ge = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oHolder, m_oOwner);
        }

        // Read before setPerformer assigns, so the obstacle is disabled here only when the first
        // performer is set.
        bool firstPerformer = m_oPerformer == null;
        setPerformer(ge);

        if(firstPerformer && ge != null)
            setNavmesh(false);

    }

    public override void onChangePerformer()
    {
        base.onChangePerformer();

        setNavmesh(false);
    }

    public override void cleanCurrentPerformer()
    {
        setNavmesh(true);
        base.cleanCurrentPerformer();
    }

    void setNavmesh(bool _bActive)
    {
        // Skipped before setup and during AI skill calculation; disabling also requires the skill
        // to be active and enabled, and it rebuilds the navmesh afterwards.
        if (m_oPerformer != null && m_bSetupDone && !AIManager.CALCULATING_SKILL)
        {
            if (_bActive || m_oSkill.isActiveAndEnabled)
            {
                m_oPerformer.m_oCombat.enableNavMeshObstacle(_bActive);

                if (!_bActive)
                    PathfindingManager.Instance.buildNavMesh();
            }
        }
    }

    public override void setup()
    {
        // Guard so the pooled line and circle are fetched only once per step.
        if (m_bSetupDone)
        {
            return;
        }

        base.setup();

        m_oUIPathLinePool = CombatUI.Instance.getPathfindingLineFromPool().GetComponent<PathLine>();
        m_oUICirclePool = CombatUI.Instance.getCircleFromPool().GetComponent<UICircle>();

        m_oSkill.m_aoUIInstancesPreviews.Add(m_oUIPathLinePool);
        m_oSkill.m_aoUIInstancesPreviews.Add(m_oUICirclePool);
    }

    public override void calculateStep()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.calculateStep();

        // Cleared so a path from an earlier call is not reused when no branch below produces one.
        m_oPathInterpolator = null;

        if (m_oTarget.m_aoTargets.Count > 0) // ENTITY TARGET
        {
            if (m_bFlee)
            {
                Vector2 directionToFlee;

                if (m_bFromTargetPosition)
                {
                    // Example: performer at (0,0) and target at (3,4) give direction (-0.6,-0.8);
                    // with m_fDistance 5 the flee point is (-3,-4), while the else branch gives
                    // (3,4).
                    directionToFlee = (m_oPerformer.getPosition() - m_oTarget.m_aoTargets[0].getPosition()).normalized;
                }
                else
                {
                    directionToFlee = (m_oTarget.m_aoTargets[0].getPosition() - m_oPerformer.getPosition()).normalized;
                }

                Vector2 pointToFlee = m_oPerformer.getPosition() + directionToFlee * m_fDistance;

                m_oPathInterpolator = GameUtils.getPathInterpolator(pointToFlee, m_oPerformer, m_oPerformer.m_oPathfinding.getDistancePerAP(), 1f, 0f);
            }
            else
            {
                // Already in contact: no path is built, so update later skips movement and goes
                // straight to the end timeline.
                if (GameUtils.isEntityInContactWith(m_oPerformer, m_oTarget.m_aoTargets[0])) return;

                m_oPathInterpolator = m_oTarget.getPath(m_oTarget.m_aoTargets[0]);
            }
        }
        else // TARGET CURSOR
        {
            // The budget is the APs left plus the skill's conditioned APs minus the skill's cost:
            // 5 + 1 - 2 gives 4. The cursor is then snapped to the reachable end point.
            m_oPathInterpolator = GameUtils.getPathInterpolator(m_oTarget.getPosition(), m_oPerformer, m_oPerformer.m_oPathfinding.getDistancePerAP(), m_oPerformer.m_oCombat.getActionPointsLeft() + m_oPerformer.m_oCombat.getSkillConditionedAPs(m_oSkill) - m_oSkill.m_iActionPoints, 0.3f);
            if (m_oPathInterpolator != null)
                m_oTarget.setCursorPosition(m_oPathInterpolator.endPoint);
        }

        if (m_oPathInterpolator != null)
        {
            m_avPath = m_oPathInterpolator.GetPath();
            if (!Utils.isNullOrEmpty(m_avPath))
                GameUtils.calculateMovingBySteps(m_oPerformer, m_avPath);
            m_oPerformer.setPreviewPosition(m_oPathInterpolator.endPoint);
        }

        // Covers are recomputed even when no path was found.
        CombatManager.Instance.reCalculateCovers(true);
    }

    public override void preview()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.preview();

        // UI drawing and preview marking are skipped during AI skill calculation.
        if (!AIManager.CALCULATING_SKILL)
        {
            if (m_oPathInterpolator != null)
            {
                m_avPath = m_oPathInterpolator.GetPath();
                if (!Utils.isNullOrEmpty(m_avPath))
                {
                    GameUtils.setLinePath(m_oUIPathLinePool, Utils.posXZ(m_oPerformer), CombatUI.Instance.m_fLineRendererDefaultWidth);
                    GameUtils.updateLinePath(m_oUIPathLinePool, Utils.posXZ(m_oPerformer), m_oPerformer.getRadius(), m_avPath, m_oPerformer.m_oPathfinding.getDistancePerAP(), 0.25f);
                    GameUtils.setCircle(m_oUICirclePool, m_oPerformer.getPosition(), m_oPerformer.getRadius());

                    GameUtils.previewMovingBySteps(m_oPerformer, m_avPath, null, null);
                }
            }
            else
            {
                // With no path, the pooled line and circle are reset so no stale preview stays
                // visible.
                m_oUIPathLinePool.resetPos();
                m_oUICirclePool.resetPos();
            }
            m_oPerformer.usedInPreview();
            m_oOwner.usedInPreview();
        }
    }

    public override void doStep()
    {
        base.doStep();

        m_bStartMoving = true;

        // Recalculated at execution, so positions that changed since the preview are used.
        calculateStep();

        // Speed is sampled once here and stays fixed for the whole movement.
        m_fPerformerVelocity = m_oPerformer.m_oPathfinding.getSpeed();

        if (m_oPathInterpolator != null)
        {
            // The obstacle is re-enabled and the navmesh position is committed to the end point
            // before the performer visibly moves.
            setNavmesh(true);
            m_oPerformer.m_oCombat.setNavmeshPosition(m_oPathInterpolator.endPoint, false, true);
        }
    }

    public override void update()
    {
        if (!checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }

        if (!m_bStartMoving)
        {
            if (m_oTimeline == null)
            {
                doStep();
            }
            else
            {
                m_oTimeline.update();

                // Movement starts only after the start timeline has no timed events left and it
                // has no PlayStep component.
                if (m_oTimeline.m_iTimedEventsLeft <= 0 && m_oTimeline.GetComponent<PlayStep>() == null)
                {
                    doStep();
                }
            }
        }

        if (m_bStartMoving)
        {
            // A null interpolator, from contact or a failed path, skips movement entirely.
            if (m_bReachedEndPath || m_oPathInterpolator == null)
            {
                if (m_oEndTimeline != null)
                {
                    m_oEndTimeline.update();
                }

                if (m_oEndTimeline == null || m_oEndTimeline.m_iTimedEventsLeft <= 0)
                {
                    m_oPerformer.m_oVisual.playAnimationIdle(0f);
                    m_bFinished = true;
                    return;
                }
            }
            else
            {
                // The first movement frame only starts the animation and footstep loop; the
                // position begins changing on the next update.
                if (!m_bThingsDoneOnce)
                {
                    m_bThingsDoneOnce = true;
                    m_oPerformer.m_oVisual.playAnimation(m_oPerformer.m_oVisual.m_sAnimationPathfinding);
                    m_oPerformer.m_oPathfinding.playFootstepLoop();
                    return;
                }
                moveWithPathfinding();
            }
        }
    }

    public override void cleanStep()
    {
        base.cleanStep();

        // Each pooled item is returned only if it still exists.
        if (m_oUICirclePool) m_oUICirclePool.returnToPool();
        if (m_oUIPathLinePool) m_oUIPathLinePool.returnToPool();
    }

    void moveWithPathfinding()
    {
        Vector2 v2PrevPos = m_oPathInterpolator.position;

        // Example: a speed of 4 plus an extra 1 at a delta of 0.02 s advances 0.1 units this
        // frame.
        m_oPathInterpolator.distance += (m_fPerformerVelocity + m_fExtraVelocity) * Time.deltaTime;

        Vector2 v2NextPos = m_oPathInterpolator.position;

        if (!m_bDontFace) GameUtils.setFacing(m_oPerformer, v2NextPos);

        // A small tolerance so floating-point error still counts as arrival.
        bool bReachedTarget = m_oPathInterpolator.remainingDistance < 0.0001f;

        m_oPerformer.setPosition(v2NextPos, bReachedTarget);

        CombatManager.Instance.reCalculateCovers(false);
        ZoneManager.Instance.checkZonesPropagating(m_oPerformer);

        // Triggers and zones are checked along the segment from the previous position to the new
        // one, not just at the new point.
        GameUtils.checkTriggersOrZonesNew(m_oPerformer, v2PrevPos, v2NextPos, false, bReachedTarget);
        UIPositionerManager.Instance.needsToRecalculatePositions();

        if (bReachedTarget)
        {
            m_bReachedEndPath = true;

            if (m_oEndTimeline != null)
            {
                // Activated once on arrival; update then drives this timeline on later frames
                // until its timed events run out.
                m_oEndTimeline.activate(true);
            }
        }
    }
}
