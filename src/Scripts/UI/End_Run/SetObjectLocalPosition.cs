/*
 * A timed event that, when played, moves a target, or this object if none is set, to a point
 * between two local positions chosen by Percentage.
 */
using UnityEngine;

public class SetObjectLocalPosition : TimedEvent
{
    public Transform m_oTarget;
    public Vector3 m_vStartLocalPosition;
    public Vector3 m_vEndLocalPosition;
    [SerializeField] private float m_fPercentage;

    public float Percentage
    {
        get => m_fPercentage;
        set => m_fPercentage = value;
    }

    public Vector3 getLocalPosition()
    {
        // Values above 1 are read as percent: 50 gives 0.5, 150 clamps to 1, and 1 itself means
        // the end position.
        float l_fT = Mathf.Clamp01(m_fPercentage > 1f ? m_fPercentage / 100f : m_fPercentage);
        return Vector3.Lerp(m_vStartLocalPosition, m_vEndLocalPosition, l_fT);
    }

    public override void play()
    {
        base.play();
        Transform l_oTarget = m_oTarget != null ? m_oTarget : transform;
        l_oTarget.localPosition = getLocalPosition();
    }
}
