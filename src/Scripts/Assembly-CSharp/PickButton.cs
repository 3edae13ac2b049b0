/*
 * Forwards clicks to LevelUpManager with the ItemVisual cached from the same GameObject in Awake;
 * subclasses may override the virtual handlers.
 */
using UnityEngine;

public class PickButton : MonoBehaviour, SelectableTarget
{
    protected ItemVisual m_oItemVisual;

    private void Awake()
    {
        m_oItemVisual = GetComponent<ItemVisual>();
    }

    public virtual void mouseClick()
    {
        if (SceneSingleton<ManagementUI>.Instance.m_oTransmutationStoneScreen.isActiveAndEnabled)
            return;

        // Modes are checked in order and the first match wins; true marks a skill pick, false a
        // stat upgrade, and no active mode means no action.
        if (SceneSingleton<LevelUpManager>.Instance.isPickingSkill())
        {
            SceneSingleton<LevelUpManager>.Instance.pickedSkillOrStat(m_oItemVisual, true);
        }
        else if (SceneSingleton<LevelUpManager>.Instance.isUpgradingSkill())
        {
            SceneSingleton<LevelUpManager>.Instance.upgradeSkill(m_oItemVisual);
        }
        else if (SceneSingleton<LevelUpManager>.Instance.isUpgradingStat())
        {
            SceneSingleton<LevelUpManager>.Instance.pickedSkillOrStat(m_oItemVisual, false);
        }
    }
    public virtual void mouseEnter()
    {
    }
    public virtual void mouseExit()
    {
    }
}
