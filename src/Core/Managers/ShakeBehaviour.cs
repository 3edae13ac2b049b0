/*
 * Temporary component that shakes its transform's local position, rotation or scale. setShake
 * stores the parameters, start captures the base pose, and Update waits out the freeze time,
 * applies an offset every frame, then restores the pose and destroys itself once the duration has
 * passed. Calling start without setShake leaves the duration at zero, so the first update after
 * any freeze restores and removes the component.
 */
using UnityEngine;

public class ShakeBehaviour : MonoBehaviour
{
    public enum eShakeType
    {
        POSITION,
        ROTATION,
        SCALE
    }

    public enum eShakeMethod
    {
        RANDOM,
        SINE
    }

    /// <summary>
    /// Scales the amount to units: an amount of 5 moves at most 0.05.
    /// </summary>
    private const float ms_fAmountScale = 0.01f;
    private static readonly System.Random ms_oRandom = new System.Random();

    private float m_fAmount;
    private float m_fDuration;
    private bool m_bDecay;
    private float m_fFreezeTime;
    private eShakeType m_eType;
    private eShakeMethod m_eMethod;
    private Vector3 m_vInitialPosition;
    private Quaternion m_qInitialRotation;
    private Vector3 m_vInitialScale;
    private float m_fElapsed;
    private bool m_bRunning;

    public void setShake(float _fAmount, float _fDuration, bool _bDecay, eShakeType _eType, eShakeMethod _eMethod, float _fFreezeTime = 0f)
    {
        m_fAmount = _fAmount;
        m_fDuration = _fDuration;
        m_bDecay = _bDecay;
        m_eType = _eType;
        m_eMethod = _eMethod;
        m_fFreezeTime = _fFreezeTime;
    }

    public void start()
    {
        start(transform.localPosition, transform.localScale);
    }

    public void start(Vector3 _vInitialPosition)
    {
        start(_vInitialPosition, transform.localScale);
    }

    public void start(Vector3 _vInitialPosition, Vector3 _vInitialScale)
    {
        m_vInitialPosition = _vInitialPosition;
        m_vInitialScale = _vInitialScale;
        // Rotation is always captured from the current transform, with no override.
        m_qInitialRotation = transform.localRotation;
        m_fElapsed = 0f;
        m_bRunning = true;
    }

    /// <summary>
    /// Restores the pose only if a shake was running, but destroys the component in every case.
    /// </summary>
    public void cancelShake()
    {
        if (m_bRunning)
        {
            restore();
        }
        m_bRunning = false;
        Destroy(this);
    }

    private void restore()
    {
        transform.localPosition = m_vInitialPosition;
        transform.localRotation = m_qInitialRotation;
        transform.localScale = m_vInitialScale;
    }

    /// <summary>
    /// Uniform value in [-1, 1).
    /// </summary>
    private float random()
    {
        return (float)(ms_oRandom.NextDouble() * 2.0 - 1.0);
    }

    private void Update()
    {
        if (!m_bRunning)
        {
            return;
        }
        m_fElapsed += Time.deltaTime;
        if (m_fElapsed < m_fFreezeTime)
        {
            return;
        }
        float l_fTime = m_fElapsed - m_fFreezeTime;
        if (l_fTime >= m_fDuration)
        {
            restore();
            m_bRunning = false;
            Destroy(this);
            return;
        }
        // Decay falls linearly to zero: amount 10, duration 2, at 0.5 seconds gives 10 times 0.01
        // times 0.75, which is 0.075.
        float l_fAmount = m_fAmount * ms_fAmountScale * (m_bDecay && m_fDuration > 0f ? 1f - l_fTime / m_fDuration : 1f);
        // Sine mode moves only X and Y, at different rates, and leaves Z at zero.
        Vector3 l_vOffset = m_eMethod == eShakeMethod.RANDOM
            ? new Vector3(random(), random(), random()) * l_fAmount
            : new Vector3(Mathf.Sin(l_fTime * 60f), Mathf.Cos(l_fTime * 45f), 0f) * l_fAmount;
        switch (m_eType)
        {
            case eShakeType.POSITION:
                transform.localPosition = m_vInitialPosition + l_vOffset;
                break;
            case eShakeType.ROTATION:
                // Only the X offset is used, as a roll around Z: an offset of 0.075 becomes 7.5
                // degrees.
                transform.localRotation = m_qInitialRotation * Quaternion.Euler(0f, 0f, l_vOffset.x * 100f);
                break;
            case eShakeType.SCALE:
                // Uniform scale change by the X offset on every axis.
                transform.localScale = m_vInitialScale + Vector3.one * l_vOffset.x;
                break;
        }
    }
}
