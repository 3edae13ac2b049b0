/*
 * Checks game rules that need no scene: seeded controlled-random prize draws, the crystal level
 * condition against saved and reloaded progression, and the skill description parser's
 * placeholders. draw reseeds the RUN random stream before each batch, so two batches with the same
 * seed can be compared pick by pick. The loot table is read from JSON into a ControlledRandomLoot.
 * The run save's controlled-random dictionary is initialised before any drawing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests : GameTest
{
    private static List<eNodePrize> draw(ControlledRandomLoot<eNodePrize> _oLoot, int _iSeed, int _iCount)
    {
        RandomUtils.initializeSeed("RUN", _iSeed);
        List<eNodePrize> l_aePicks = new List<eNodePrize>();
        for (int i = 0; i < _iCount; i++)
        {
            l_aePicks.Add(_oLoot.getLoot());
        }
        return l_aePicks;
    }

    [Fact]
    public void controlledRandomRepeatsPicksForASeedAndMakesAnOverpickedPrizeRarer()
    {
        ControlledRandomLoot<eNodePrize> l_oLoot = new ControlledRandomLoot<eNodePrize>();
        JsonUtility.FromJsonOverwrite("{\"m_fPenalizationParameter\":5,\"m_aoLootTable\":[{\"m_eType\":1,\"m_iAmount\":1},{\"m_eType\":4,\"m_iAmount\":1}]}", l_oLoot);
        DataManager.SaveDataRun.initControlledRandomDictionary();

        List<eNodePrize> l_aeFresh = draw(l_oLoot, 7, 40);
        // Seed 7 must repeat its 40 picks exactly, and seed 8 must give a different list.
        Assert.Equal(l_aeFresh, draw(l_oLoot, 7, 40));
        Assert.NotEqual(l_aeFresh, draw(l_oLoot, 8, 40));
        // The test expects a fresh table to pick the equipment cache 12 to 28 times in 40 draws.
        Assert.InRange(l_aeFresh.Count(e => e == eNodePrize.EquipmentCache), 12, 28);

        // Six recorded equipment cache picks are expected to drop its count, for the same seed 7
        // batch, to at most 6 from the fresh range of 12 to 28.
        for (int i = 0; i < 6; i++)
        {
            DataManager.SaveDataRun.addLootPicked(eNodePrize.EquipmentCache);
        }
        Assert.InRange(draw(l_oLoot, 7, 40).Count(e => e == eNodePrize.EquipmentCache), 0, 6);
    }

    [Fact]
    public void crystalLevelConditionFollowsTheSavedProgressionBothWays()
    {
        DataManager l_oData = new GameObject("Data").AddComponent<DataManager>();
        new GameObject("Managers").AddComponent<RiftAnalytics.AnalyticsManager>().gameObject.AddComponent<GameplayManager>();
        l_oData.createEmptySaveData();
        IsCrystalLevelEqualOrHigher l_oAtLeast3 = new IsCrystalLevelEqualOrHigher();
        JsonUtility.FromJsonOverwrite("{\"m_iValue\":3}", l_oAtLeast3);
        Condition l_oBelow3 = new IsCrystalLevelEqualOrHigher();
        JsonUtility.FromJsonOverwrite("{\"m_iValue\":3,\"m_bNegate\":true}", l_oBelow3);
        // The negated condition is used through its Clone, so the check depends on m_bNegate
        // surviving cloning.
        l_oBelow3 = (Condition)l_oBelow3.Clone();
        Assert.False(l_oAtLeast3.isMet());
        Assert.True(l_oBelow3.isMet());

        DataManager.SaveDataProgression.m_iCrystalLevel = 3;
        // Saving and then creating empty save data resets the level in memory, so the condition
        // stays false until load reads the saved level 3 back.
        l_oData.saveGame();
        l_oData.createEmptySaveData();
        Assert.False(l_oAtLeast3.isMet());

        l_oData.load();
        Assert.True(l_oAtLeast3.isMet());
        Assert.False(l_oBelow3.isMet());
    }

    [Fact]
    public void descriptionParserFillsTheSkillTextFromItsActions()
    {
        new GameObject("Common").AddComponent<GameCommon>();
        Skill l_oSkill = new GameObject("Skill").AddComponent<Skill>();
        GameObject l_oStep = new GameObject("Action");
        l_oStep.transform.SetParent(l_oSkill.transform);
        SkillAction l_oAction = l_oStep.AddComponent<SkillAction>();
        l_oAction.m_fAccuracy = 1.25f;
        l_oAction.m_aoActions.Add(new SkillAction.Action { m_fValue = 12.25f });
        l_oSkill.m_bRanked = true;
        l_oSkill.m_iRank = 1;
        l_oSkill.m_fSkillStrength = 3f;
        // The expected text renders accuracy 1.25 as +25% and skill strength 3 as 3, while
        // {damage1} names a second action that does not exist and comes out as non.
        l_oSkill.m_sActionDescription = "Deals {damage0} damage ({acc0}), push {strength0}, then {damage1}.";

        Assert.Equal("Deals 25 damage (+25%), push 3, then non.", l_oSkill.getSkillDescription());
    }

    [Fact]
    public void descriptionParserReadsTheNamedTriggerOfAnOnEventSkill()
    {
        new GameObject("Common").AddComponent<GameCommon>();
        Skill l_oSkill = new GameObject("Skill").AddComponent<Skill>();
        Skill l_oEventSkill = new GameObject("EventSkill").AddComponent<Skill>();
        GameObject l_oStep = new GameObject("Action");
        l_oStep.transform.SetParent(l_oSkill.transform);
        l_oStep.AddComponent<SkillAction>().m_aoModifiers.Add(new ImpassOnEventSkill { m_oSkill = l_oEventSkill });
        foreach (int l_iDuration in new[] { 2, 5 })
        {
            GameObject l_oTrigger = new GameObject("Trigger" + l_iDuration);
            l_oTrigger.transform.SetParent(l_oEventSkill.transform);
            l_oTrigger.AddComponent<StepTrigger>().m_aoModifiers.Add(new ImpassOnEventSkill { m_oSkill = l_oEventSkill, m_iDuration = l_iDuration });
        }
        // trigger1 selects the second StepTrigger child, the one with duration 5, so the text is
        // expected to read 5 rather than 2.
        l_oSkill.m_sActionDescription = "Lasts {oes0_trigger1_oes0_duration} turns.";

        Assert.Equal("Lasts 5 turns.", l_oSkill.getSkillDescription());
    }
}
