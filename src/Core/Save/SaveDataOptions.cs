/*
 * Serializable player settings: music and effects volume, screen shake, analytics consent, and the
 * version string used through ISave.
 */
using System;

[Serializable]
public class SaveDataOptions : AutoSerializableData, ISave
{
    public string m_sVersion;
    public float m_fMusicVolume = 1f;
    public float m_fFXVolume = 1f;
    public bool m_bShake = true;
    public bool m_bSendAnalyticsData;

    public string Version { get { return m_sVersion; } set { m_sVersion = value; } }
}
