/*
 * Contract for rewards offered on level-up: identity and display data, rarity, upgrade and
 * previous links, removals, prerequisites and a description reset.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ILevelUpReward
{
    string getID();
    string getName();
    string getDescription();
    Sprite getIcon();
    eSkillRarity getRarity();
    ILevelUpReward getUpgradedVersion();
    ILevelUpReward getPreviousVersion();
    List<ILevelUpReward> getRemoveWhenObtained();
    List<ILevelUpReward> getRequisites();
    void resetDescription();
}
