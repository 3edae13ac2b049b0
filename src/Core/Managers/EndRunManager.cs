/*
 * Gives the fill speed of the crystal experience bar, which rises linearly from the first call and
 * is multiplied while any key is held. Example: 2 s after the first call the speed is 40 + 20 × 2
 * = 80, or 320 while fast-forwarding.
 */
using UnityEngine;

public class EndRunManager : StateMachineSingleton<EndRunManager>
{
    public float m_fCrystalExperienceBarSpeed = 40f;
    public float m_fCrystalExperienceBarAcceleration = 20f;
    public float m_fFastForwardMultiplier = 4f;
    private float m_fBarStartTime = -1f;

    public float getCrystalExperienceBarSpeed()
    {
        if (m_fBarStartTime < 0f)
        {
            m_fBarStartTime = Time.time;
        }
        float l_fSpeed = m_fCrystalExperienceBarSpeed + m_fCrystalExperienceBarAcceleration * (Time.time - m_fBarStartTime);
        bool l_bFastForward = SceneSingleton<RewiredManager>.Instance != null ? SceneSingleton<RewiredManager>.Instance.anyKeyHeld() : Input.anyKey;
        return l_bFastForward ? l_fSpeed * m_fFastForwardMultiplier : l_fSpeed;
    }
}
