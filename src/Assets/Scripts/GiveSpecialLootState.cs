using UnityEngine;

/// <summary>
/// This TimedEvent goes inside the EndCombatGiveSpecialLoot state.
/// It's used to glue each stage of the reward giving sequence and timeline together to keep track of which it is currently needed.
/// </summary>
public class GiveSpecialLootTimedEventWrapper : TimedEvent
{
    public enum eGiveSpecialLootStages
    {
        PrepareNextPrize,
        ShowNextPrize,
        ShowLootType,
        HideCurrentLoot,
        ResetIndex,
        PrepareScreen
    }

    [SerializeField] private eGiveSpecialLootStages m_eGiveSpecialLootStages;
    [SerializeField] private EndCombatGiveSpecialLoot m_oGivePrizeState;

    public override void play()
    {
        base.play();

        switch (m_eGiveSpecialLootStages)
        {
            default:
                break;
            case eGiveSpecialLootStages.PrepareNextPrize:
                m_oGivePrizeState.prepareNextNodePrize();
                break;
            case eGiveSpecialLootStages.ShowNextPrize:
                m_oGivePrizeState.showNextReward();
                break;
            case eGiveSpecialLootStages.ShowLootType:
                m_oGivePrizeState.showLootTypeScreen();
                break;   
            case eGiveSpecialLootStages.HideCurrentLoot:
                m_oGivePrizeState.hideCurrentLoot();
                break;
            case eGiveSpecialLootStages.ResetIndex:
                m_oGivePrizeState.resetCurrentIndex();
                break;
            case eGiveSpecialLootStages.PrepareScreen:
                m_oGivePrizeState.prepareScreen();
                break;
        }

    }
}
