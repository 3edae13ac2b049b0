/*
 * Unity component holding one float setting and no behavior of its own.
 */
using UnityEngine;

public class PartialCollider : MonoBehaviour
{
    /// <summary>
    /// Unity serializes this public field, so saved scene or prefab values replace the 0.5 default.
    /// </summary>
    public float m_fObstacleHitPercentage = 0.5f;
}
