/*
 * Describes something the player can unlock, which also acts as a level-up reward by wrapping
 * another reward. Each UnlockRequirement checks a crystal-level threshold and an optional
 * condition, and isUnlocked needs all of them. Name, description and icon prefer the inspector
 * values and fall back to the wrapped reward. Version links, removals, requisites and the
 * description reset are delegated to the wrapped reward.
 */
using System.Collections.Generic;
using UnityEngine;

public class Unlockable : MonoBehaviour, ILevelUpReward, IIdentifiable
{
    [System.Serializable]
    public class UnlockRequirement
    {
        public eUnlockableNeed m_eUnlockNeed;
        public int m_iCost;
        [SerializeField]
        private float m_fSecondCost;
        [SerializeReference]
        public Condition m_oCondition;

        public float getSecondCost()
        {
            return m_fSecondCost;
        }

        public bool isMet()
        {
            bool l_bMet = true;
            switch (m_eUnlockNeed)
            {
                case eUnlockableNeed.CRYSTAL_LEVEL:
                    // The crystal level must reach the cost, e.g. a cost of 3 needs level 3 or
                    // more; with no progression save the check fails. Other need types pass this
                    // switch.
                    l_bMet = DataManager.SaveDataProgression != null && DataManager.SaveDataProgression.m_iCrystalLevel >= m_iCost;
                    break;
            }
            // A null condition counts as met.
            return l_bMet && (m_oCondition == null || m_oCondition.isMet());
        }
    }

    [SerializeField]
    private string m_sID;
    public eUnlock m_eUnlock;
    [SerializeField]
    private eSkillRarity m_eRarity;
    public UnlockRequirement[] m_aoRequirements = new UnlockRequirement[0];
    public string m_sName;
    public string m_sDescription;
    public Sprite m_oIcon;
    [SerializeField]
    private MonoBehaviour m_oReward;
    /// <summary>
    /// Reward set from code; when it is null, the inspector reward is used if it implements
    /// ILevelUpReward.
    /// </summary>
    private ILevelUpReward m_oRewardSet;

    public string ID
    {
        get { return m_sID; }
        set { m_sID = value; }
    }

    public eSkillRarity Rarity
    {
        get { return m_eRarity; }
    }

    public ILevelUpReward Reward
    {
        get { return m_oRewardSet ?? m_oReward as ILevelUpReward; }
        set { m_oRewardSet = value; }
    }

    public bool isUnlocked()
    {
        // Null requirements are skipped, so an empty array, or one with only null entries, counts
        // as unlocked.
        for (int i = 0; i < m_aoRequirements.Length; i++)
        {
            if (m_aoRequirements[i] != null && !m_aoRequirements[i].isMet())
            {
                return false;
            }
        }
        return true;
    }

    public string getID()
    {
        return m_sID;
    }

    public string getName()
    {
        if (!string.IsNullOrEmpty(m_sName))
        {
            return m_sName;
        }
        // Falls back to the GameObject's name when there is no reward.
        return Reward != null ? Reward.getName() : name;
    }

    public string getDescription()
    {
        if (!string.IsNullOrEmpty(m_sDescription))
        {
            return m_sDescription;
        }
        return Reward != null ? Reward.getDescription() : "";
    }

    public Sprite getIcon()
    {
        if (m_oIcon != null)
        {
            return m_oIcon;
        }
        return Reward != null ? Reward.getIcon() : null;
    }

    public eSkillRarity getRarity()
    {
        // Rarity comes from this object, never from the wrapped reward.
        return m_eRarity;
    }

    public ILevelUpReward getUpgradedVersion()
    {
        return Reward != null ? Reward.getUpgradedVersion() : null;
    }

    public ILevelUpReward getPreviousVersion()
    {
        return Reward != null ? Reward.getPreviousVersion() : null;
    }

    public List<ILevelUpReward> getRemoveWhenObtained()
    {
        // Without a reward, a new empty list is returned, so callers can add to it without
        // affecting anything else.
        return Reward != null ? Reward.getRemoveWhenObtained() : new List<ILevelUpReward>();
    }

    public List<ILevelUpReward> getRequisites()
    {
        return Reward != null ? Reward.getRequisites() : new List<ILevelUpReward>();
    }

    public void resetDescription()
    {
        if (Reward != null)
        {
            Reward.resetDescription();
        }
    }
}
