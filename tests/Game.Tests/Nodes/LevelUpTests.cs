/*
 * Runs the level-up flow in a test scene. Each test builds a HUD with the level-up screen and
 * three reward cards, a fighter with four skills in the run's party, and a skill tome in the
 * inventory, then uses the tome from the team screen. The tests click or hold inputs and step the
 * engine loop by frames. They check that the level-up manager starts skill picking and that the
 * tome leaves the inventory. The first test also checks that a reroll is counted and that the
 * clicked card's reward is learnt. Each test ends by asserting the engine loop recorded no
 * exceptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static NodeScene;

public class LevelUpTests : GameTest
{
    private static Skill skill(string _sID)
    {
        GameObject l_oPrefab = new GameObject(_sID);
        l_oPrefab.SetActive(false);
        Skill l_oSkill = l_oPrefab.AddComponent<Skill>();
        l_oSkill.ID = _sID;
        // FindObjectOfType returns null when no ContentManager is loaded, so this needs the scene
        // managers in place first; fighterAndTome calls managers() before any skill().
        Object.FindObjectOfType<ContentManager>().m_aoAllRewards.Add(l_oSkill);
        return l_oSkill;
    }

    // A reward card of the level-up screen: the skill visual with its pick button
    private static SkillVisual card(int _iIndex)
    {
        GameObject l_oCard = new GameObject("card" + _iIndex);
        // Kept inactive so Unity defers Awake and OnEnable until the visual, pip, pick button and
        // cursor target are attached and the card is in ManagementUI's list; it is activated last.
        l_oCard.SetActive(false);
        SkillVisual l_oVisual = fill(child<SkillVisual>(l_oCard.transform, "skill"));
        child<Image>(l_oVisual.m_oActionsPointsContainer, "pip");
        l_oVisual.gameObject.AddComponent<PickButton>();
        l_oVisual.m_oCursorTarget = l_oVisual.gameObject.AddComponent<CursorTarget>();
        // The cursor target selects the skill visual's own GameObject.
        l_oVisual.m_oCursorTarget.m_goSelectableTarget = l_oVisual.gameObject;
        SceneSingleton<ManagementUI>.Instance.m_aoLevelUpItemVisualsObjects.Add(l_oCard);
        l_oCard.SetActive(true);
        return l_oVisual;
    }

    // The HUD with the level-up screen (reroll button, skill table, three cards), a fighter with four skills in the
    // run's party and a tome in the inventory
    private static PartyCharacterData fighterAndTome(out ManagementUI _oUI, out LevelUpManager _oLevelUp, out SkillVisual[] _aoCards)
    {
        managers();
        inactive<CombatUI>();
        _oUI = hud();
        _oUI.m_oLevelUpSkillsRerollPick3 = button(null, "Reroll");
        SkillProbabilityTable l_oTable = inactive<SkillProbabilityTable>();
        l_oTable.m_aoTableRows = new List<ProbabilityTable.TableRow> { new ProbabilityTable.TableRow { m_f1 = 1f } };
        _oLevelUp = new GameObject("LevelUpManager").AddComponent<LevelUpManager>();
        set(_oLevelUp, "m_oSkillProbabilityTable", l_oTable);
        _aoCards = new[] { card(0), card(1), card(2) };

        // Four skills are registered, one more than the three cards, and the first test checks
        // that the three cards end up with three distinct reward IDs.
        PartyCharacterData l_oHero = PartyCharacterData.createCharacter(hero("hero_fighter", skill("cleave"), skill("parry"), skill("shout"), skill("charge")), true, true);
        DataManager.SaveDataRun.addCharacter(l_oHero);
        // This tome targets only an adventurer.
        inventoryItem("skill_tome", emItem.SkillTome, eSelectionTarget.Adventurer);
        return l_oHero;
    }

    [Fact]
    public void aTomeUsedOnAHeroFromTheTeamScreenOffersThreeSkillsARerollOffersAgainAndTheClickedOneIsLearnt()
    {
        PartyCharacterData l_oHero = fighterAndTome(out ManagementUI l_oUI, out LevelUpManager l_oLevelUp, out SkillVisual[] l_aoCards);
        TeamScreenNS l_oTeam = openTeamScreen(l_oUI);

        // The tome clicked in the inventory, then the hero
        click(inventoryButton("skill_tome"), 3);
        Assert.True(l_oTeam.GetComponentInChildren<UpdateItemTargetSelectionInventory>().m_oState.enabled);
        clickEntity(l_oTeam, l_oHero);
        Assert.True(l_oLevelUp.isPickingSkill());
        Assert.DoesNotContain(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "skill_tome");
        // The reroll count is read after 60 frames, and the cards are read after another 60 frames
        // following the reroll.
        EngineLoop.runFrames(60);
        int l_iRerolls = GameCommon.CurrentRun.m_iRerollsUsed;
        click(l_oUI.m_oLevelUpSkillsRerollPick3);
        Assert.Equal(l_iRerolls + 1, GameCommon.CurrentRun.m_iRerollsUsed);
        EngineLoop.runFrames(60);
        Assert.True(l_oLevelUp.isPickingSkill());
        string l_sPicked = (l_aoCards[1].m_oItem as LevelUpItem).m_oReward.getID();
        Assert.Equal(3, new HashSet<string> { l_sPicked, (l_aoCards[0].m_oItem as LevelUpItem).m_oReward.getID(), (l_aoCards[2].m_oItem as LevelUpItem).m_oReward.getID() }.Count);

        // The middle card is clicked, so the hero must have learnt exactly its reward and no
        // longer list it as available.
        click(l_aoCards[1]);
        Assert.False(l_oLevelUp.isLevelingUp());
        Assert.Equal(new[] { l_sPicked }, l_oHero.m_asLevelUpRewardsObtained);
        Assert.DoesNotContain(l_sPicked, l_oHero.m_asAvailableLevelUpRewards);
        // After the pick, the team screen's inventory is back in its idle state.
        Assert.True(l_oTeam.GetComponentInChildren<UpdateInventoryIdle>().m_oState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aTomeForAHeroOrTheCrystalClickedThenTheHeroIsUsedOnTheHeroAndOffersItsSkills()
    {
        PartyCharacterData l_oHero = fighterAndTome(out ManagementUI l_oUI, out LevelUpManager l_oLevelUp, out _);
        // A second tome that can also target the crystal; only this clicked one must be consumed,
        // and skill_tome must stay.
        inventoryItem("any_tome", emItem.SkillTome, eSelectionTarget.AdventurerCrystal);
        TeamScreenNS l_oTeam = openTeamScreen(l_oUI);

        click(inventoryButton("any_tome"), 3);
        clickEntity(l_oTeam, l_oHero);
        Assert.True(l_oLevelUp.isPickingSkill());
        Assert.DoesNotContain(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "any_tome");
        Assert.Contains(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "skill_tome");
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void withAGamepadATomeGoesToTheHeroPickedByTheShoulderButtonAndConfirmedByTheAcceptButton()
    {
        fighterAndTome(out ManagementUI l_oUI, out LevelUpManager l_oLevelUp, out _);
        openTeamScreen(l_oUI);

        click(inventoryButton("skill_tome"), 3);
        // Whatever the try block does, the finally block switches the held input to Space and runs
        // one frame before the assertions.
        try
        {
            // Holding the right shoulder button for two frames, then the submit button for three,
            // is the only path to the hero here; no entity is clicked.
            EngineLoop.hold("JoystickButton5", "RB");
            EngineLoop.runFrames(2);
            EngineLoop.hold("JoystickButton0", "UISubmit");
            EngineLoop.runFrames(3);
        }
        finally
        {
            EngineLoop.hold("Space");
            EngineLoop.runFrame();
        }
        Assert.True(l_oLevelUp.isPickingSkill());
        Assert.DoesNotContain(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "skill_tome");
        Assert.Empty(EngineLoop.exceptions);
    }
}
