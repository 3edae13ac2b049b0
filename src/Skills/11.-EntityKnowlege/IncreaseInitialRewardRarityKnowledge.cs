/*
 * A knowledge reward that swaps a character's initial skills for upgraded versions. For a party
 * character, each listed skill replaces the first initial reward whose chain of upgraded versions
 * reaches it. The description lists the configured skills whose first-level version, found by
 * following previous versions back, has an ID among the entity's initial active or passive skills.
 * The GameEntity overload of applyReward leaves the entity unchanged.
 */
using System.Collections.Generic;

using UnityEngine;

public class IncreaseInitialRewardRarityKnowledge : EntityKnowledgeEffect
{
    [SerializeField] private Skill[] m_aoSkills;

    [SerializeField] private PassiveSkill[] m_aoPassiveSkills;

    public override string getDescription(GameEntity _oEntity)
    {
        string sResponse = "";
        ILevelUpReward[] aoRewards = getRewards(_oEntity);
        for (int i = 0; i < aoRewards.Length; ++i)
        {
            sResponse += string.Format("Initial skill {0} is {1} \n", GameUtils.getSkillName(aoRewards[i]), aoRewards[i].getRarity());
        }

        return sResponse;
    }
    private ILevelUpReward[] getRewards(GameEntity _oEntity)
    {
        // Holds the configured skills to report, while aoRewards holds the entity's current
        // initial skills.
        List<ILevelUpReward> aoSkills = new List<ILevelUpReward>();

        List<ILevelUpReward> aoRewards = new List<ILevelUpReward>();
        aoRewards.AddRange(_oEntity.m_oSkills.m_aoInitialSkills.getRewards());
        aoRewards.AddRange(_oEntity.m_oSkills.m_aoInitialPassiveSkills.getRewards());

        //skills
        for (int i = 0; i < m_aoSkills.Length; ++i)
        {
            ILevelUpReward oFirstLevel = getFirstLevelSkill(m_aoSkills[i]);

            // Entity rewards are compared by ID with the chain's first level, not with the
            // configured skill itself.
            if (isRewardContained(aoRewards, oFirstLevel))
                aoSkills.Add(m_aoSkills[i]);
        }


        //Passives
        for (int i = 0; i < m_aoPassiveSkills.Length; ++i)
        {
            ILevelUpReward oFirstLevel = getFirstLevelSkill(m_aoPassiveSkills[i]);
            if (isRewardContained(aoRewards, oFirstLevel))
                aoSkills.Add(m_aoPassiveSkills[i]);

        }


        return aoSkills.ToArray();

    }
    private bool isRewardContained(List<ILevelUpReward> _aoRewards, ILevelUpReward _oReward)
    {
        for (int i = 0; i < _aoRewards.Count; ++i)
        {
            if (_aoRewards[i].getID() == _oReward.getID())
                return true;
        }

        return false;
    }
    private ILevelUpReward getFirstLevelSkill(ILevelUpReward _oReward)
    {
        ILevelUpReward oPreviousVersion = _oReward.getPreviousVersion();
        // Example: for a chain A → B → C, passing C walks back through B and returns A.
        if (oPreviousVersion == null)
            return _oReward;
        return getFirstLevelSkill(oPreviousVersion);
    }

    /// <summary>
    /// Entities are not changed by this reward; only party characters receive upgrades.
    /// </summary>
    public override void applyReward(GameEntity _oEntity)
    {

    }

    public override void applyReward(PartyCharacterData _oEntity)
    {
        for (int i = 0; i < m_aoSkills.Length; ++i)
            tryUpgradingSkill(_oEntity, m_aoSkills[i]);

        for (int i = 0; i < m_aoPassiveSkills.Length; ++i)
            tryUpgradingSkill(_oEntity, m_aoPassiveSkills[i]);

    }
    private void tryUpgradingSkill(PartyCharacterData _oChar, ILevelUpReward _oReward)
    {
        ILevelUpReward oPreviousSkill = null;
        List<ILevelUpReward> aoInitialRewards = _oChar.getInitialRewards();
        for (int i = 0; i < aoInitialRewards.Count; ++i)
        {
            ILevelUpReward oCurrentSkill = aoInitialRewards[i];
            // Only the first initial reward that upgrades into this skill is replaced; if none
            // does, nothing changes.
            if (isUpgradedVersion(oCurrentSkill, _oReward))
            {
                oPreviousSkill = oCurrentSkill;
                break;
            }
        }

        if (oPreviousSkill == null)
            return;

        // The upgraded skill takes the old one's place by removing the old one and then adding the
        // new one.
        _oChar.removeFromInitialRewards(oPreviousSkill);
        _oChar.addInitialRewards(new List<ILevelUpReward>() { _oReward });

    }
    private bool isUpgradedVersion(ILevelUpReward _oCurrentSkill, ILevelUpReward _oPossibleImproveSkill)
    {
        ILevelUpReward oUpgradedSkill = _oCurrentSkill.getUpgradedVersion();
        if (oUpgradedSkill == null)
            return false;
        // Compared by reference, unlike the ID check used for descriptions. Example: with A → B →
        // C, isUpgradedVersion(A, C) follows A to B to C and returns true, while
        // isUpgradedVersion(C, A) returns false.
        if (oUpgradedSkill == _oPossibleImproveSkill)
            return true;
        return isUpgradedVersion(oUpgradedSkill, _oPossibleImproveSkill);
    }


}
