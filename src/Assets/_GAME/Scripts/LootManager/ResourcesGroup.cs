/*
 * Rolls a resource amount for one of several quantity modes. Global luck plus _fExtraLuck is
 * passed to every roll. Preset tiers roll within the loot manager's range for that tier and are
 * then scaled by the act's loot multiplier. Custom and Probability use m_vResourcesCustom and are
 * not scaled. Any mode not handled returns 0.
 */
using UnityEngine;

[System.Serializable]
public class ResourcesGroup
{
    public eLootQuantity m_eLootQuantity = eLootQuantity.Low;
    public Vector2 m_vResourcesCustom;
    public float m_fProbability;

    public int getResourceQuantity(float _fExtraLuck)
    {
        int iResourceQuantity = 0;
        // Luck is computed once per call and shared by the probability check and the amount roll.
        float fLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100) + _fExtraLuck;
        switch (this.m_eLootQuantity)
        {
            case eLootQuantity.Custom:
                iResourceQuantity = RandomUtils.rangeInt(this.m_vResourcesCustom, "NODE", "[LootManager] Resource amount for Custom", fLuck);
                break;
            case eLootQuantity.Probability:
                // Luck is subtracted from the roll, so higher luck makes the check easier.
                // Example: a roll of 0.7 with luck 0.1 gives 0.6, which passes when m_fProbability
                // is 0.6. A failed check returns 0.
                if (RandomUtils.value("NODE", "[LootManager] Probability check") - fLuck <= this.m_fProbability)
                {
                    iResourceQuantity = RandomUtils.rangeInt(this.m_vResourcesCustom, "NODE", "[LootManager] Resource amount for Probability", fLuck);
                }
                break;
            case eLootQuantity.VeryLow:
                iResourceQuantity = RandomUtils.rangeInt(SceneSingleton<LootManager>.Instance.m_vResourcesVLow, "NODE", "[LootManager] Resource amount for VeryLow", fLuck);
                // Mathf.RoundToInt rounds halves to even. Example: a roll of 7 with multiplier 1.5
                // gives 10.5, which becomes 10.
                iResourceQuantity = Mathf.RoundToInt(iResourceQuantity * SceneSingleton<ActManager>.Instance.getLootMultiplier());
                break;
            case eLootQuantity.Low:
                iResourceQuantity = RandomUtils.rangeInt(SceneSingleton<LootManager>.Instance.m_vResourcesLow, "NODE", "[LootManager] Resource amount for Low", fLuck);
                iResourceQuantity = Mathf.RoundToInt(iResourceQuantity * SceneSingleton<ActManager>.Instance.getLootMultiplier());
                break;
            case eLootQuantity.Mid:
                iResourceQuantity = RandomUtils.rangeInt(SceneSingleton<LootManager>.Instance.m_vResourcesMid, "NODE", "[LootManager] Resource amount for Mid", fLuck);
                iResourceQuantity = Mathf.RoundToInt(iResourceQuantity * SceneSingleton<ActManager>.Instance.getLootMultiplier());
                break;
            case eLootQuantity.High:
                iResourceQuantity = RandomUtils.rangeInt(SceneSingleton<LootManager>.Instance.m_vResourcesHigh, "NODE", "[LootManager] Resource amount for High", fLuck);
                iResourceQuantity = Mathf.RoundToInt(iResourceQuantity * SceneSingleton<ActManager>.Instance.getLootMultiplier());
                break;
            case eLootQuantity.VeryHigh:
                iResourceQuantity = RandomUtils.rangeInt(SceneSingleton<LootManager>.Instance.m_vResourcesVHigh, "NODE", "[LootManager] Resource amount for Very High", fLuck);
                iResourceQuantity = Mathf.RoundToInt(iResourceQuantity * SceneSingleton<ActManager>.Instance.getLootMultiplier());
                break;
            case eLootQuantity.Infinite:
                // Infinite skips every roll and returns int.MaxValue. Adding to this value can
                // overflow.
                iResourceQuantity = int.MaxValue;
                break;
        }
        return iResourceQuantity;
    }
}
