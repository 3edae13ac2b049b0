/*
 * Sets one float shader property on every renderer under this object, inactive ones included, from
 * the current time of day. The base intensity is scaled by the night multiplier when the time is
 * one of the flagged emissive times, and by the day multiplier otherwise. It runs on each enable.
 */
using UnityEngine;

public class VisualEmissiveController : MonoBehaviour
{
    public string m_sProperty = "_EmissionIntensity";
    public float m_fBaseIntensity = 1f;
    public float m_fDayMultiplier = 0f;
    public float m_fNightMultiplier = 1f;
    public eTimeOfDay m_eEmissiveTimes = eTimeOfDay.Evening | eTimeOfDay.Night;

    private void OnEnable()
    {
        applyEmissive();
    }

    public void applyEmissive()
    {
        // With no run save data the time falls back to morning, which with the default flags gives
        // 1 × 0 = 0.
        eTimeOfDay l_eTime = DataManager.SaveDataRun != null ? DataManager.SaveDataRun.m_eTimeOfDay : eTimeOfDay.Morning;
        // This is a bitwise test, so any shared flag bit counts as emissive.
        bool l_bEmissive = (m_eEmissiveTimes & l_eTime) != 0;
        float l_fIntensity = m_fBaseIntensity * (l_bEmissive ? m_fNightMultiplier : m_fDayMultiplier);
        MaterialPropertyBlock l_oBlock = new MaterialPropertyBlock();
        foreach (Renderer l_oRenderer in GetComponentsInChildren<Renderer>(true))
        {
            l_oRenderer.GetPropertyBlock(l_oBlock);
            l_oBlock.SetFloat(m_sProperty, l_fIntensity);
            l_oRenderer.SetPropertyBlock(l_oBlock);
        }
    }
}
