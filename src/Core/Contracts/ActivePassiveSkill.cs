/*
 * Pairs an optional active skill with an optional passive skill and exposes both as level-up
 * rewards.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ActivePassiveSkill
{
    [SerializeField]
    private Skill m_oActiveSkill;
    [SerializeField]
    private PassiveSkill m_oPassiveSkill;

    public ILevelUpReward[] Skills
    {
        get
        {
            // Builds a new array on each access, active skill first, holding zero to two entries.
            List<ILevelUpReward> l_aoSkills = new List<ILevelUpReward>();
            if (m_oActiveSkill != null)
            {
                l_aoSkills.Add(m_oActiveSkill);
            }
            if (m_oPassiveSkill != null)
            {
                l_aoSkills.Add(m_oPassiveSkill);
            }
            return l_aoSkills.ToArray();
        }
    }

    public ILevelUpReward LowestVersionSkill
    {
        get
        {
            ILevelUpReward[] l_aoSkills = Skills;
            // Starts from the active skill when present, otherwise from the passive one, and walks
            // back through previous versions. The chain must end in null for the loop to stop.
            ILevelUpReward l_oSkill = l_aoSkills.Length > 0 ? l_aoSkills[0] : null;
            while (l_oSkill != null && l_oSkill.getPreviousVersion() != null)
            {
                l_oSkill = l_oSkill.getPreviousVersion();
            }
            return l_oSkill;
        }
    }
}
