/*
 * Base for cinematic steps that slide entities at constant speed while their sprites fade in,
 * ending on the idle animation. On activation the subclass picks the entities and the transforms
 * to move. The direction is then set per transform, the subclass places the start positions, and
 * the moving animation and footstep loop begin. Each update adds elapsed time, moves every
 * transform, raises alpha toward one and marks the step finished once time exceeds the duration.
 * m_vDirection is a single shared field, so subclasses recompute it for each transform right
 * before it is used.
 */
using UnityEngine;

public abstract class FadeMoveCinematicEvent : Behavior
{
    [SerializeField] protected float m_fDuration = 0;
    [SerializeField] protected float m_fDistance = 0;

    protected GameEntity[] m_aoEntities = null;
    protected Transform[] m_aoTransformsToMove = null;
    protected Vector3 m_vDirection = Vector3.zero;
    protected float m_vSpeed = 0;

    protected float m_fTimePassed = 0;

    public override void activate()
    {
        base.activate();
        m_fTimePassed = 0;

        setEntities();
        setTransformToMove();
        for (int i = 0; i < m_aoTransformsToMove.Length; i++)
            setDirection(m_aoTransformsToMove[i]);
        setInitialPosition();
        playMovingAnimation();

        // Speed is set after the start positions are placed; for example, a distance of 4 over a
        // duration of 2 gives 2 units per second.
        m_vSpeed = m_fDistance  / m_fDuration;
    }

    public override void update()
    {
        base.update();
        m_fTimePassed += Time.deltaTime;

        moveTransforms();
        updateFade();

        if (m_fTimePassed > m_fDuration)
        {
            m_bFinished = true;
            playIdleAnimation();
        }
    }

    protected abstract void setInitialPosition();
    protected abstract void setEntities();
    protected abstract void setTransformToMove();

    /// <summary>
    /// The base version only turns non-fixed-facing entities right or left from the sign of
    /// m_vDirection.x, so an override must assign m_vDirection before calling it.
    /// </summary>
    protected virtual void setDirection(Transform _oTransformToMove)
    {
        for (int i = 0; i < m_aoEntities.Length; i++)
        {
            EVisual oVisual = m_aoEntities[i].m_oVisual;

            if (oVisual.isFixedFacing()==false)
                oVisual.setFacingRightOrLeft(m_vDirection.x > 0);
        }
    }

    protected void playMovingAnimation() 
    {
        for (int i = 0; i < m_aoEntities.Length; i++)
        {
            m_aoEntities[i].m_oVisual.playAnimation(m_aoEntities[i].m_oVisual.m_sAnimationPathfinding, false);
            m_aoEntities[i].m_oPathfinding?.playFootstepLoop();
        }
    }

    protected void playIdleAnimation()
    {
        for (int i = 0; i < m_aoEntities.Length; i++)
        {
            m_aoEntities[i].m_oVisual.playAnimationIdle(0f, true);
        }
    }

    protected void moveTransforms()
    {
        for (int i = 0; i < m_aoTransformsToMove.Length; i++)
        {
            setDirection(m_aoTransformsToMove[i]);
            m_aoTransformsToMove[i].position += m_vDirection * m_vSpeed * Time.deltaTime;
        }
    }

    private void updateFade()
    {
        for (int i = 0; i < m_aoEntities.Length; i++)
        {
            // Alpha grows linearly from 0 to 1; for example, 0.5 s into a 2 s duration gives 0.25,
            // and it stays at 1 past the end.
            float fAlpha = Mathf.Clamp01(m_fTimePassed / m_fDuration);
            m_aoEntities[i].m_oVisual.setSpritesAlphaTo(fAlpha);
        }
    }
}
