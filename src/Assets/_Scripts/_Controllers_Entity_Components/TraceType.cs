/*
 * Stores a trace position. If it is left at zero, Awake replaces it with the local position, so an
 * explicit zero is never kept.
 */
using UnityEngine;

public class TraceType : MonoBehaviour
{
    public bool m_bIsFixed;
    public Vector3 m_vTracePosition;

    private void Awake()
    {
        if (m_vTracePosition == Vector3.zero)
            m_vTracePosition = transform.localPosition;
    }
}
