/*
 * Exercises the in-game debug console inside a built combat scene. console() assembles a
 * Rift.Console with its text display, input field, scrollbar, visual parent and status prefab, and
 * type() enters one command line and runs a frame so the command takes effect. Each test opens the
 * console with the Control+Shift+Alt+M chord, types commands, and checks the combat state each
 * command changed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatConsoleTests : GameTest
{
    private static Rift.Console console()
    {
        GameObject l_oConsole = new GameObject("Console");
        // Kept inactive until every field below is assigned, so Unity runs the component's Awake
        // and OnEnable only once they are all set.
        l_oConsole.SetActive(false);
        GameObject l_oVisual = CombatScene.child(l_oConsole, "Visual");
        Rift.Console l_oComponent = l_oConsole.AddComponent<Rift.Console>();
        l_oComponent.m_oInfoDisplayTMP = CombatScene.add<TextMeshProUGUI>(l_oVisual, "Text");
        l_oComponent.m_oInputField = CombatScene.add<TMP_InputField>(l_oVisual, "InputField");
        l_oComponent.m_oScrollbar = CombatScene.add<Scrollbar>(l_oVisual, "Scrollbar");
        set(l_oComponent, "m_oVisualParent", l_oVisual);
        set(l_oComponent, "m_oStatusPrefab", new ImpassStatus());
        l_oConsole.SetActive(true);
        return l_oComponent;
    }

    private static void type(string _sLine)
    {
        TMP_InputField.typeLine(_sLine);
        EngineLoop.runFrame();
    }

    [Fact]
    public void combatCommandsChangeTheHeroesHideTheUIDamageAndEndTheTurnToAWin()
    {
        CombatScene l_oScene = CombatScene.build();
        Rift.Console l_oConsole = console();
        l_oScene.start();
        CombatManager l_oCombat = l_oScene.m_oCombat;
        GameEntity l_oFighter = l_oCombat.getAllAllies()[1], l_oBandit = l_oCombat.getAllEnemies()[0];

        // Holding the chord for one frame opens the console. It is held again after the turn
        // change, before the next command.
        EngineLoop.hold("LeftControl", "LeftShift", "LeftAlt", "M");
        EngineLoop.runFrame();
        type("add poisoned hero_fighter turns 2 3");
        // The fighter's poison status is read back at level 3.
        Assert.Equal(3, l_oFighter.m_oModifiers.getStatus(eStatus.Poisoned, false).getLevel());
        type("add ap 1 hero_fighter");
        // The fighter starts its turn with 2 AP, so adding 1 gives 3.
        Assert.Equal(3, l_oFighter.m_oCombat.getActionPointsLeft());
        type("increase hunger hero_fighter");
        Assert.Equal(eStatusHunger.HUNGRY, l_oFighter.m_oCharacter.m_eStatusHunger);
        type("add corruption 5 hero_fighter");
        Assert.Equal(5f, l_oFighter.m_oHero.m_fBlight);
        type("show combat ui false");
        // Hiding the combat UI hides both the fighter's element UI and the end-turn button.
        Assert.False(l_oFighter.m_oElementUI.gameObject.activeSelf || CombatUI.Instance.m_oEndTurn.gameObject.activeSelf);
        type("show combat ui true");
        Assert.True(l_oFighter.m_oElementUI.gameObject.activeSelf);
        type("damage 3 all enemy");
        // The bandit's 10 life minus 3 leaves 7.
        Assert.Equal(7f, l_oBandit.m_oCombat.m_fCurrentLife);
        EngineLoop.runFrames(60);
        type("end turn");
        EngineLoop.runFrames(30);
        // After "end turn" the current team is no longer the heroes'.
        Assert.False(l_oCombat.getCurrentTeam().m_bHumanTeam);
        EngineLoop.hold("LeftControl", "LeftShift", "LeftAlt", "M");
        EngineLoop.runFrame();
        // 9 damage on the bandit's 7 remaining life kills it. After 200 frames the combat has
        // ended in victory.
        type("damage 9 bandit");
        EngineLoop.runFrames(200);
        Assert.False(l_oCombat.isInCombat());
        Assert.True(l_oCombat.m_oCombatData.m_bVictoryOrDefeat);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void equippingAllCrystalRunesGivesTheFirstRankRunesToTheParty()
    {
        CombatScene l_oScene = CombatScene.build();
        GameObject l_oRunes = CombatScene.child((Component)null, "Runes", false);
        foreach (int l_iRank in new[] { 1, 2 })
        {
            CrystalRune l_oRune = CombatScene.add<CrystalRune>(l_oRunes, "rune" + l_iRank);
            l_oRune.ID = "rune" + l_iRank;
            l_oRune.m_iRank = l_iRank;
            // Rank 1 adds 0.1 dodge and rank 2 adds 0.2, so the fighter's dodge shows which rank
            // was equipped.
            l_oRune.m_aoModifiers.Add(new ImpassEffect(eModifierStat.Dodge100) { m_fValue = 0.1f * l_iRank });
            SceneSingleton<ContentManager>.Instance.m_aoAllCrystalRunes.Add(l_oRune);
        }
        Rift.Console l_oConsole = console();
        l_oScene.start();
        GameEntity l_oFighter = l_oScene.m_oCombat.getAllAllies()[1];
        Assert.Equal(0f, l_oFighter.m_oModifiers.getEffectValue(eModifierStat.Dodge100));

        EngineLoop.hold("LeftControl", "LeftShift", "LeftAlt", "M");
        EngineLoop.runFrame();
        type("equip all crystal runes");
        // Despite "all", only the rank 1 rune ends up equipped.
        Assert.Equal(new[] { "rune1" }, SceneSingleton<GameCommon>.Instance.getAllEquippedRunes().ConvertAll(r => r.ID));
        // Compared to 3 decimal places, since the effect is a float.
        Assert.Equal(0.1f, l_oFighter.m_oModifiers.getEffectValue(eModifierStat.Dodge100), 3);
        Assert.Empty(EngineLoop.exceptions);
    }
}
