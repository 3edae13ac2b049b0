using UnityEngine;

public class VisualEmissiveController : MonoBehaviour
{
    public string m_sProperty = "_EmissionIntensity";
    public float m_fBaseIntensity = 1f;
    public float m_fDayMultiplier = 0f;
    public float m_fNightMultiplier = 1f;
    public eTimeOfDay m_eEmissiveTimes = eTimeOfDay.Evening | eTimeOfDay.Night;

    private float m_fCurrentIntensity;

    public float CurrentIntensity => m_fCurrentIntensity;

    private void OnEnable()
    {
        applyEmissive();
    }

    public void applyEmissive()
    {
        eTimeOfDay l_eTime = DataManager.SaveDataRun != null ? DataManager.SaveDataRun.m_eTimeOfDay : eTimeOfDay.Morning;
        bool l_bEmissive = (m_eEmissiveTimes & l_eTime) != 0;
        m_fCurrentIntensity = m_fBaseIntensity * (l_bEmissive ? m_fNightMultiplier : m_fDayMultiplier);
        MaterialPropertyBlock l_oBlock = new MaterialPropertyBlock();
        foreach (Renderer l_oRenderer in GetComponentsInChildren<Renderer>(true))
        {
            l_oRenderer.GetPropertyBlock(l_oBlock);
            l_oBlock.SetFloat(m_sProperty, m_fCurrentIntensity);
            l_oRenderer.SetPropertyBlock(l_oBlock);
        }
    }
}
