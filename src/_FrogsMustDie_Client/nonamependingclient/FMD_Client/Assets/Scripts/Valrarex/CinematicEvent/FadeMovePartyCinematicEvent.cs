/*
 * Specializes the fade-and-move event for team 0. It targets the team's members and moves their
 * shared parent transform along the facing of a SubScene's human team spawn point.
 */
using UnityEngine;

public class FadeMovePartyCinematicEvent : FadeMoveCinematicEvent
{
    [SerializeField] eReferencePosition m_eReferencePosition = default;

    protected override void setInitialPosition()
    {
        // With Forward, the parent is first pushed back by the travel distance along the current
        // direction.
        if (m_eReferencePosition == eReferencePosition.Forward)
            m_aoTransformsToMove[0].position -= m_vDirection * m_fDistance;
    }

    protected override void setEntities()
    {
        m_aoEntities = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers().ToArray();
    }

    protected override void setTransformToMove()
    {
        m_aoTransformsToMove = new Transform[] { StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].m_oEntitiesParent };
    }

    protected override void setDirection(Transform _oTransformToMove)
    {
        SubScene oSubScene = FindAnyObjectByType<SubScene>();
        m_vDirection = oSubScene.m_oHumanTeamSpawnPointGeneric.rotation * Vector3.forward;

        // Forward reverses the spawn point's forward vector before the base class uses it.
        if (m_eReferencePosition == eReferencePosition.Forward)
            m_vDirection *= -1;

        base.setDirection(_oTransformToMove);
    }

    protected void updateFade()
    {
        for (int i = 0; i < m_aoEntities.Length; i++)
        {
            // Alpha is the elapsed fraction of the duration, clamped to 0..1. For example, 0.5 s
            // of 2 s gives 0.25.
            float fAlpha = Mathf.Clamp01(m_fTimePassed / m_fDuration);
            m_aoEntities[i].m_oVisual.setSpritesAlphaTo(fAlpha);
        }
    }

    public enum eReferencePosition
    {
        Forward,
        Backwards,
    }
}
