/*
 * Drives the team screen through its inventory states with a fighter in the run's party. weapon
 * registers an inactive weapon in the content manager's item list so that lookups by ID find it.
 * stickAndSword gives the fighter a basic stick as initial weapon, adds the character to the run
 * save and puts a sword in the inventory. fighterAndSword does the same after creating the
 * managers. Each test opens the screen on the HUD, clicks inventory entries and character slots,
 * then checks which inventory state is enabled, what the inventory holds and that no exception was
 * logged.
 */
using UnityEngine;
using Xunit;
using static NodeScene;

public class TeamScreenTests : GameTest
{
    private static Weapon weapon(string _sID, bool _bBasic)
    {
        Weapon l_oWeapon = inactive<Weapon>();
        l_oWeapon.ID = _sID;
        l_oWeapon.m_iType = emItem.Weapon;
        l_oWeapon.m_bBasicEquipment = _bBasic;
        Object.FindObjectOfType<ContentManager>().m_aoAllItems.Add(l_oWeapon);
        return l_oWeapon;
    }

    private static PartyCharacterData fighterAndSword()
    {
        managers();
        return stickAndSword();
    }

    // A fighter with a stick in the run's party and a sword in the inventory
    internal static PartyCharacterData stickAndSword()
    {
        GameEntity l_oFighter = hero("hero_fighter");
        l_oFighter.m_oHero.m_oInitialWeapon = weapon("stick", true);
        PartyCharacterData l_oHero = PartyCharacterData.createCharacter(l_oFighter, true, true);
        DataManager.SaveDataRun.addCharacter(l_oHero);
        GameCommon.CurrentRun.addItem(weapon("sword", false));
        return l_oHero;
    }

    [Fact]
    public void clickingAnInventoryWeaponThenTheHerosWeaponSlotEquipsIt()
    {
        PartyCharacterData l_oHero = fighterAndSword();
        TeamScreenNS l_oTeam = openTeamScreen(hud());
        Assert.True(l_oTeam.isActiveAndEnabled);
        Assert.Equal(l_oHero, l_oTeam.getSelectedGameEntity().m_oCharacter);
        Assert.True(l_oTeam.GetComponentInChildren<UpdateInventoryIdle>().m_oState.enabled);
        // Before any click, the fighter wields the stick given as initial weapon.
        Assert.Equal("stick", l_oHero.m_oWeapon.Item.ID);

        // Picking the sword puts the screen in the equip action state; clicking the hero's weapon
        // slot then equips the sword and returns the screen to idle.
        click(inventoryButton("sword"), 3);
        Assert.True(l_oTeam.GetComponentInChildren<UpdateInventoryEquipAction>().enabled);
        click(l_oTeam.m_oWeapon.m_oCursorTarget, 3);
        Assert.Equal("sword", l_oHero.m_oWeapon.Item.ID);
        Assert.True(l_oTeam.GetComponentInChildren<UpdateInventoryIdle>().m_oState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void anUpgradeStoneClickedThenAnInventoryWeaponUpgradesItAndIsUsed()
    {
        fighterAndSword();
        // The stone targets equipment, so the next inventory click, on the sword, chooses the item
        // to upgrade.
        inventoryItem("upgrade_stone", emItem.UpgradeStone, eSelectionTarget.Equipment);
        TeamScreenNS l_oTeam = openTeamScreen(hud());

        click(inventoryButton("upgrade_stone"), 3);
        click(inventoryButton("sword"), 3);
        Item l_oSword = SceneSingleton<GameCommon>.Instance.getInventory().Find(i => i.ID == "sword");
        // One recorded upgrade on the sword and the stone's absence from the inventory show the
        // stone was applied and used up; target selection then ends.
        Assert.Equal(1, GameCommon.CurrentRun.getTimesUpgraded(l_oSword));
        Assert.DoesNotContain(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "upgrade_stone");
        Assert.False(l_oTeam.GetComponentInChildren<UpdateItemTargetSelectionInventory>().m_oState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void anElixirWhenNoHeroHasASkillToUpgradeIsRefusedAndKept()
    {
        PartyCharacterData l_oHero = fighterAndSword();
        // The elixir targets adventurers, and this fighter has learnt no skill with an upgraded
        // version.
        inventoryItem("skill_elixir", emItem.SkillElixir, eSelectionTarget.Adventurer);
        TeamScreenNS l_oTeam = openTeamScreen(hud());

        click(inventoryButton("skill_elixir"), 3);
        clickEntity(l_oTeam, l_oHero);
        // A single NumbersUI under the cursor manager is what the refusal leaves; the elixir stays
        // and the screen returns to idle.
        Assert.Single(CursorManager.Instance.GetComponentsInChildren<NumbersUI>(true));
        Assert.Contains(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "skill_elixir");
        Assert.True(l_oTeam.GetComponentInChildren<UpdateInventoryIdle>().m_oState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void anElixirClickedThenTheCrystalWhichCannotTakeItIsRefusedAndKept()
    {
        PartyCharacterData l_oHero = fighterAndSword();
        // The fighter's learnt skill has an upgraded version: the elixir can be used
        Skill l_oSkill = inactive<Skill>();
        l_oSkill.ID = "cleave";
        l_oSkill.m_oSkillVersions = new SkillRarityVersions { m_oUpgradedVersion = inactive<Skill>() };
        SceneSingleton<ContentManager>.Instance.m_aoAllRewards.Add(l_oSkill);
        l_oHero.m_asLevelUpRewardsObtained.Add(l_oSkill.ID);
        // A crystal joins the party as a second character, and the elixir is aimed at it rather
        // than at the fighter.
        PartyCharacterData l_oCrystal = PartyCharacterData.createCharacter(crystal(), true, true);
        DataManager.SaveDataRun.addCharacter(l_oCrystal);
        inventoryItem("skill_elixir", emItem.SkillElixir, eSelectionTarget.Adventurer);
        TeamScreenNS l_oTeam = openTeamScreen(hud());

        click(inventoryButton("skill_elixir"), 3);
        clickEntity(l_oTeam, l_oCrystal);
        Assert.Single(CursorManager.Instance.GetComponentsInChildren<NumbersUI>(true));
        Assert.Contains(SceneSingleton<GameCommon>.Instance.getInventory(), i => i.ID == "skill_elixir");
        // Unlike the refusal in the previous test, this one leaves the screen in target selection
        // instead of idle.
        Assert.True(l_oTeam.GetComponentInChildren<UpdateItemTargetSelectionInventory>().m_oState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
