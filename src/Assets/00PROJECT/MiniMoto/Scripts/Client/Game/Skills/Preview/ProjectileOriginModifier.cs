/*
 * A component holding one public Vector3, m_vDelta, and no behaviour of its own.
 */
using UnityEngine;

public class ProjectileOriginModifier : MonoBehaviour
{
    public Vector3 m_vDelta;
}
