/*
 * A temporary zoom-and-pan effect. setZoom records the camera's size and position. Each frame, a
 * weight taken from the curve, or 1 − t without a curve, shrinks the orthographic size by the
 * amount and moves the transform toward the target by the move fraction. At the end both return to
 * their start values and the component destroys itself.
 */
using UnityEngine;

public class CameraZoom : MonoBehaviour
{
    private Camera m_oCamera;
    private float m_fDuration;
    private float m_fAmount;
    private AnimationCurve m_oCurve;
    private Vector3 m_vInitialPosition;
    private Vector3 m_vMoveOffset;
    private float m_fInitialSize;
    private float m_fElapsed;
    private bool m_bRunning;

    public void setZoom(float _fDuration, float _fAmount, AnimationCurve _oCurve, Vector2 _vTarget, float _fMoveAmount)
    {
        m_oCamera = GetComponentInChildren<Camera>(true);
        m_fDuration = _fDuration;
        m_fAmount = _fAmount;
        m_oCurve = _oCurve;
        m_vInitialPosition = transform.position;
        Vector3 l_vTarget = _vTarget.toVector3xz();
        l_vTarget.y = m_vInitialPosition.y;
        m_vMoveOffset = (l_vTarget - m_vInitialPosition) * _fMoveAmount;
        m_fInitialSize = m_oCamera != null ? m_oCamera.orthographicSize : 0f;
        m_fElapsed = 0f;
        m_bRunning = true;
    }

    private void Update()
    {
        if (!m_bRunning)
        {
            return;
        }
        m_fElapsed += Time.deltaTime;
        float l_fTime = m_fDuration > 0f ? Mathf.Clamp01(m_fElapsed / m_fDuration) : 1f;
        // Example: with no curve and half the time elapsed, the weight is 0.5, so the size drops
        // by half the amount. The last frame forces the weight to 0, which restores the camera
        // exactly.
        float l_fValue = l_fTime >= 1f ? 0f : (m_oCurve != null ? m_oCurve.Evaluate(l_fTime) : 1f - l_fTime);
        if (m_oCamera != null)
        {
            m_oCamera.orthographicSize = m_fInitialSize - m_fAmount * l_fValue;
        }
        transform.position = m_vInitialPosition + m_vMoveOffset * l_fValue;
        if (l_fTime >= 1f)
        {
            m_bRunning = false;
            Destroy(this);
        }
    }
}
