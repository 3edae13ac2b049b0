/*
 * Moves one entity along a navmesh path at a fixed speed, one step per call. The constructor
 * builds the path interpolator up front. moveWithPathfinding is then called repeatedly, once per
 * frame since each step scales by Time.deltaTime. It runs the start visuals on the first call,
 * advances the performer on every call, and switches to the idle animation on the call that
 * reaches the end. IsFinished tells the caller when to stop.
 */
using UnityEngine;

public class PathfindingMove
{
    private GameEntity m_oPerformer = null;
    private PathInterpolator m_oPathInterpolator = null;

    private float m_fPerformerVelocity = 0;
    private bool m_bCompleted = false;
    private bool m_bHasStarted = false;

    public PathfindingMove(GameEntity _oPerformer, Vector2 _vFinalPos, float _fSpeed)
    {
        m_oPerformer = _oPerformer;
        m_bCompleted = false;
        m_bHasStarted = false;

        m_fPerformerVelocity = _fSpeed;

        // The obstacle is switched off only around the path query, then set back to the state read
        // here.
        bool bNavMeshObstacleEnabled = m_oPerformer.m_oCombat.isNavMeshEnabled();

        m_oPerformer.m_oCombat.enableNavMeshObstacle(false, false, false);
        m_oPathInterpolator = GameUtils.getPathInterpolator(_vFinalPos, m_oPerformer,
            m_oPerformer.m_oPathfinding.getDistancePerAP(), 100f, 0f);
        m_oPerformer.m_oCombat.enableNavMeshObstacle(bNavMeshObstacleEnabled, false, false);
    }

    public void moveWithPathfinding()
    {
        if (m_bCompleted == false)
        {
            if (m_bHasStarted == false)
            {
                onStart();
            }

            move();

            if (m_bCompleted == true)
            {
                onComplete();
            }
        }
    }

    private void onStart()
    {
        m_bHasStarted = true;

        // Visual
        m_oPerformer.m_oVisual.playAnimation(m_oPerformer.m_oVisual.m_sAnimationPathfinding, false);
        m_oPerformer.m_oPathfinding?.playFootstepLoop();
    }

    private void move()
    {
        Vector2 _vLastPosition = m_oPathInterpolator.position;
        // Distance grows by speed times frame time. For example, speed 5 over a 0.02 s frame
        // advances 0.1 units along the path.
        m_oPathInterpolator.distance += m_fPerformerVelocity * Time.deltaTime;
        Vector2 _vNewPosition = m_oPathInterpolator.position;

        GameUtils.setFacing(m_oPerformer, _vNewPosition, false);
        m_oPerformer.setPosition(_vNewPosition, m_bCompleted, false);

        // Completes once less than 0.0001 of the path remains; after that, moveWithPathfinding
        // does nothing.
        m_bCompleted = m_oPathInterpolator.remainingDistance < 0.0001f;

        SceneSingleton<UIPositionerManager>.Instance.needsToRecalculatePositions();
    }

    private void onComplete()
    {
        m_oPerformer.m_oVisual.playAnimationIdle(0f, true);
    }

    public bool IsFinished()
    {
        return m_bCompleted;
    }
}
