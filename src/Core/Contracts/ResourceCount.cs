/*
 * Serializable, read-only count of one resource type, plus a flag for recovery when combat ends.
 * The two-argument constructor leaves that flag false, so only serialized data can set it.
 */
using UnityEngine;

[System.Serializable]
public class ResourceCount
{
    [SerializeField]
    private emItem m_eResource;
    [SerializeField]
    private int m_iNumberOfResources;
    [SerializeField]
    private bool m_bRecuperableOnCombatEnd;

    public ResourceCount()
    {
    }

    public ResourceCount(emItem _eResource, int _iNumberOfResources)
    {
        m_eResource = _eResource;
        m_iNumberOfResources = _iNumberOfResources;
    }

    public emItem getResource()
    {
        return m_eResource;
    }

    public int getNumberOfResources()
    {
        return m_iNumberOfResources;
    }

    public bool isRecuperableOnCombatEnd()
    {
        return m_bRecuperableOnCombatEnd;
    }
}
