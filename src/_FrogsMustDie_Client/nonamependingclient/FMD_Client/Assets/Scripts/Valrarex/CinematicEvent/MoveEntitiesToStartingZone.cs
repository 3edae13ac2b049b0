/*
 * Specializes the fade-move step to move either the team at index 1 (when Enemies is chosen) or
 * the serialized reference entities, relative to the sub-scene's generic human-team spawn point.
 * The entity list and the transform list come from the same source, chosen by m_eTarget. In
 * Forward mode each transform is first pulled back by m_fDistance from the spawn point, so moving
 * over the duration brings it roughly back to where it stood. In Backwards mode the entities start
 * in place and move directly away from the spawn point.
 */
using UnityEngine;

public class MoveEntitiesToStartingZone : FadeMoveCinematicEvent
{
    [SerializeField] private eReferencePosition m_eReferencePosition = default;
    [SerializeField] private eTarget m_eTarget = eTarget.References;
    [SerializeField] private GameEntity[] m_aoReferenceEntities = null;

    protected override void setDirection(Transform _oTransformToMove)
    {
        // The sub-scene lookup runs on every direction call, which happens per transform at
        // activation and again each frame during the move.
        SubScene oSubScene = FindAnyObjectByType<SubScene>();
        Vector3 targetPosition = oSubScene.m_oHumanTeamSpawnPointGeneric.position;

        m_vDirection = (targetPosition - _oTransformToMove.position).normalized;

        if (m_eReferencePosition == eReferencePosition.Backwards)
            m_vDirection *= -1;

        base.setDirection(_oTransformToMove);
    }

    protected override void setEntities()
    {
        if (m_eTarget == eTarget.Enemies)
        {
            m_aoEntities = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[1].getMembers().ToArray();
        }
        else
        {
            m_aoEntities = m_aoReferenceEntities;
        }
    }

    protected override void setInitialPosition()
    {
        for (int i = 0; i < m_aoTransformsToMove.Length; i++)
        {
            setDirection(m_aoTransformsToMove[i]);
            if (m_eReferencePosition == eReferencePosition.Forward)
                m_aoTransformsToMove[i].position -= m_vDirection * m_fDistance;
        }
    }

    protected override void setTransformToMove()
    { 
        GameEntity[] aoEntities;

        if (m_eTarget == eTarget.Enemies)
        {
            aoEntities = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[1].getMembers().ToArray();
        }
        else
        {
            aoEntities = m_aoReferenceEntities;
        }

        m_aoTransformsToMove = new Transform[aoEntities.Length];

        for (int i = 0; i < aoEntities.Length; i++)
        {
            m_aoTransformsToMove[i] = aoEntities[i].transform;
        }
    }

    public enum eReferencePosition
    {
        Forward,
        Backwards,
    }

    public enum eTarget
    {
        References,
        Enemies
    }
}
