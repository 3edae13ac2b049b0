/*
 * Inspector links to a skill's previous and upgraded versions. Either getter returns null when the
 * linked component is not an ILevelUpReward.
 */
using UnityEngine;

[System.Serializable]
public class SkillRarityVersions
{
    public MonoBehaviour m_oPreviousVersion;
    public MonoBehaviour m_oUpgradedVersion;

    public ILevelUpReward getUpgradedReward()
    {
        return m_oUpgradedVersion as ILevelUpReward;
    }

    public ILevelUpReward getPreviousReward()
    {
        return m_oPreviousVersion as ILevelUpReward;
    }
}
