/*
 * When played, sets every listed entity to face left or right as configured, skipping entities
 * that have no visual.
 */
using UnityEngine;

public class FaceToCinematicEvent : TimedEvent
{
    [SerializeField] private eFacePosition m_eFaceTo = eFacePosition.Left;
    [SerializeField] private GameEntity[] m_aoEntities = null;

    public override void play()
    {
        base.play();

        for (int i = 0; i < m_aoEntities.Length; i++)
        {
            // Right maps to true and Left to false, and the value is the same for every entity.
            bool bFaceRight = m_eFaceTo == eFacePosition.Right ? true : false;

            if (m_aoEntities[i].m_oVisual != null)
            {
                m_aoEntities[i].m_oVisual.setFacingRightOrLeft(bFaceRight);
            }
        }
    }

    public enum eFacePosition
    {
        Left,
        Right,
    }
}
