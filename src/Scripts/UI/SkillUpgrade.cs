/*
 * Fills a pair of skill visuals with a level-up reward and its upgraded version. Each visual gets
 * a LevelUpItem component on first use, reuses it afterwards, and that item carries the reward
 * info into initialize.
 */
using UnityEngine;

public class SkillUpgrade : MonoBehaviour
{
    public SkillVisual m_oCurrent;
    public SkillVisual m_oUpgraded;

    public void setSkill(ILevelUpReward _oCurrentReward)
    {
        if (m_oCurrent.gameObject.GetComponent<LevelUpItem>() == null)
        {
            m_oCurrent.gameObject.AddComponent<LevelUpItem>();
        }
        LevelUpItem item = m_oCurrent.gameObject.GetComponent<LevelUpItem>();

        item.setInfo(_oCurrentReward);
        m_oCurrent.initialize(item, 1);

        if (m_oUpgraded.gameObject.GetComponent<LevelUpItem>() == null)
        {
            m_oUpgraded.gameObject.AddComponent<LevelUpItem>();
        }
        item = m_oUpgraded.gameObject.GetComponent<LevelUpItem>();
        item.setInfo(_oCurrentReward.getUpgradedVersion());
        m_oUpgraded.initialize(item, 1);
    }
}
