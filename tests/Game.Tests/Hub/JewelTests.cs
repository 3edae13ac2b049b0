/*
 * Follows a finished run back to Xander Tower: a crystal level-up state spends the run's
 * earthglass pieces, levels the crystal and unlocks a jewel skill. The tower then shows its
 * new-jewel icon, and its jewel button opens a screen whose unlocked slot holds that jewel. jewel
 * and slot build the skill and its UI, and boot must run before the managers and states are added.
 */
using Plugins.Animate_UI_Materials;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JewelTests : GameTest
{
    /// <summary>
    /// The passive skill sits on an inactive object and is wrapped in an ActivePassiveSkill through
    /// its private field.
    /// </summary>
    private static ActivePassiveSkill jewel(string _sID)
    {
        PassiveSkill l_oSkill = HubScene.add<PassiveSkill>(_sID, null, false);
        l_oSkill.ID = _sID;
        ActivePassiveSkill l_oJewel = new ActivePassiveSkill();
        set(l_oJewel, "m_oPassiveSkill", l_oSkill);
        return l_oJewel;
    }

    /// <summary>
    /// The slot has an Image icon and a "new" child as first-use marker, which the test expects to
    /// turn active.
    /// </summary>
    private static JewelSkillUIComponent slot(Component _oParent)
    {
        JewelSkillUIComponent l_oSlot = HubScene.add<JewelSkillUIComponent>("jewel", _oParent);
        set(l_oSlot, "m_oIcon", l_oSlot.gameObject.AddComponent<Image>());
        set(l_oSlot, "m_bFirstUseIcon", HubScene.child("new", l_oSlot));
        return l_oSlot;
    }

    [Fact]
    public void aJewelUnlockedAtTheEndOfARunShowsUnlockedOnTheJewelScreen()
    {
        HubScene.boot();
        // Thresholds 10, 20, 30 with max level 3; with 15 earthglass pieces set below, the test
        // expects level 1, between the first two thresholds.
        CrystalData l_oCrystal = HubScene.add<CrystalData>("crystalData");
        set(l_oCrystal, "m_aoExperienceNeeded", new[] { 10, 20, 30 });
        set(l_oCrystal, "m_iMaxLevel", 3);
        set(SceneSingleton<GameCommon>.Instance, "m_aoUnlockableJewelSkills", new[] { jewel("jewel_of_haste") });
        // An unlock of the crystal-skill kind, needing crystal level 1.
        Unlockable l_oUnlock = HubScene.add<Unlockable>("gemAtLevel1");
        l_oUnlock.ID = "gem_1";
        l_oUnlock.m_eUnlock = eUnlock.CRYSTAL_SKILL;
        l_oUnlock.m_aoRequirements = new[] { new Unlockable.UnlockRequirement { m_eUnlockNeed = eUnlockableNeed.CRYSTAL_LEVEL, m_iCost = 1 } };
        SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.Add(l_oUnlock);
        HubScene.add<RiftAnalytics.AnalyticsManager>("analytics", null, false);
        HubScene.add<EndRunManager>("endRunManager", null, false);
        HubScene.add<MainMenuManager>("mainMenu");
        // ManagementUI comes from boot and is inactive; it is given the end-of-run texts and bar
        // the level-up fills.
        ManagementUI l_oUI = ManagementUI.Instance;
        l_oUI.m_oCrystalJewelUnlock = HubScene.child("jewelUnlock", l_oUI);
        l_oUI.m_oEndRunContinueText = HubScene.add<TextMeshProUGUI>("continue", l_oUI);
        l_oUI.m_oEndRunCrystalLevelText = HubScene.add<TextMeshProUGUI>("level", l_oUI);
        l_oUI.m_oEndRunCrystalExperienceText = HubScene.add<TextMeshProUGUI>("experience", l_oUI);
        l_oUI.m_oEndRunEarthglassPiecesLeftText = HubScene.add<TextMeshProUGUI>("pieces", l_oUI);
        l_oUI.m_oEndRunCrystalExpBarFill = HubScene.add<GraphicPropertyOverrideFloat>("bar", l_oUI);
        DataManager.SaveDataRun.m_iEarthglassPieces = 15;

        // The end of the run levels the crystal up; back in Xander Tower its jewel button opens the jewel screen
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        HubScreenState l_oTower = HubScene.hub(out State l_oStartRun);
        // The tower's parent is the menu state machine; the level-up state added to its
        // default-active list runs first on activation and hands over to the tower through
        // m_oNextState.
        StateMachine l_oGame = l_oTower.transform.parent.GetComponent<StateMachine>();
        State l_oEndRun = HubScene.add<State>("crystalLevelUp", l_oGame);
        l_oGame.m_aoDefaultActive.Add(l_oEndRun);
        EndRunCrystalLevelup l_oLevelUp = l_oEndRun.gameObject.AddComponent<EndRunCrystalLevelup>();
        set(l_oLevelUp, "m_oOnCommonJewel", HubScene.add<SetObjectLocalPosition>("onCommonJewel", l_oEndRun).gameObject);
        l_oLevelUp.m_oNextState = l_oTower;
        // The jewels state is a child of the tower and is registered as the tower's jewel state.
        State l_oJewels = HubScene.add<State>("jewels", l_oTower);
        set(l_oTower, "m_oJewelState", l_oJewels);
        JewelScreenController l_oScreen = HubScene.add<JewelScreenController>("jewelScreen");
        set(l_oScreen, "m_oInitialJewelsParent", HubScene.child("initial", l_oScreen).transform);
        Transform l_oUnlocked = HubScene.child("unlocked", l_oScreen).transform;
        set(l_oScreen, "m_oUnlockedJewelsParent", l_oUnlocked);
        // The one slot under the unlocked parent, where the unlocked jewel is expected to appear.
        JewelSkillUIComponent l_oSlot = slot(l_oUnlocked);
        set(l_oGame.gameObject.AddComponent<SetCurrentJewelScreenController>(), "m_oJewelScreenController", l_oScreen);
        l_oJewels.gameObject.AddComponent<UpdateJewelScreen>();
        l_oGame.gameObject.SetActive(true);

        // First wait for the level-up to finish and the tower to start, then up to 5 frames for
        // the new-jewel icon.
        Assert.True(HubScene.runUntil(() => l_oTower.enabled, 300));
        Assert.True(HubScene.runUntil(() => ((GameObject)HubScene.get(l_oTower, "m_oNewJewelIcon")).activeSelf, 5));
        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oJewelButton"));
        // One more frame after the click before the jewels state is checked.
        EngineLoop.runFrame();
        Assert.True(l_oJewels.enabled);
        Assert.Equal(1, DataManager.SaveDataProgression.m_iCrystalLevel);
        Assert.Equal(new[] { "jewel_of_haste" }, DataManager.SaveDataProgression.m_asJewelSkillUnlockedIDs);
        Assert.True(l_oSlot.gameObject.activeSelf);
        Assert.Equal("jewel_of_haste", l_oSlot.ID);
        // The slot's first-use marker is active for a jewel that has just been unlocked.
        Assert.True(((GameObject)HubScene.get(l_oSlot, "m_bFirstUseIcon")).activeSelf);
        Assert.Empty(EngineLoop.exceptions);
    }
}
