using System.Collections.Generic;
using UnityEngine;

public interface ILevelUpReward
{
    string getID();
    string getName();
    string getDescription();
    string getSkillDescription();
    string getI2Key();
    Sprite getIcon();
    int getRank();
    int getCost();
    eSkillRarity getRarity();
    ILevelUpReward getUpgradedVersion();
    ILevelUpReward getPreviousVersion();
    List<ILevelUpReward> getRemoveWhenObtained();
    List<ILevelUpReward> getRequisites();
    void resetDescription();
}
