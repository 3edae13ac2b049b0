/*
 * Drives the rune screen through the hub as a player would. A helper builds each rune twice: once
 * as content registered in the content manager, and once as a clickable screen item. The test
 * writes the screen's fields by name, hangs a runes state under the tower state and opens it with
 * the tower's button. Clicks on the items then check the slot limits, the saved list of equipped
 * rune IDs and its order. Closing the screen must return the tower to its idle state.
 */
using Plugins.Animate_UI_Materials;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MirrorOfNightTests : GameTest
{
    /// <summary>
    /// The CrystalRune holds the ID, shape type and branch and joins the content manager's rune
    /// list. The MirrorOfNightItem under the given parent lists that rune as its only reward and
    /// gets the select target, image and "selected" child the screen uses. Both objects carry the
    /// same name.
    /// </summary>
    private static MirrorOfNightItem rune(string _sID, eEarthglassSkillType _eType, eEarthglassSkillBranch _eBranch, Component _oParent)
    {
        CrystalRune l_oRune = HubScene.add<CrystalRune>(_sID, HubScene.prefabs().transform);
        l_oRune.ID = _sID;
        set(l_oRune, "m_eType", _eType);
        set(l_oRune, "m_eBranch", _eBranch);
        SceneSingleton<ContentManager>.Instance.m_aoAllCrystalRunes.Add(l_oRune);
        MirrorOfNightItem l_oItem = HubScene.add<MirrorOfNightItem>(_sID, _oParent);
        l_oItem.gameObject.AddComponent<PopUpInfo>();
        set(l_oItem, "m_aoRewardList", new System.Collections.Generic.List<CrystalRune> { l_oRune });
        l_oItem.m_oCursorSelect = HubScene.add<CursorTarget>("select", l_oItem);
        l_oItem.m_oImage = l_oItem.gameObject.AddComponent<Image>();
        l_oItem.m_oImage.material = new Material(Shader.Find("UI/Default"));
        l_oItem.m_oSelectedSkill = HubScene.child("selected", l_oItem);
        return l_oItem;
    }

    /// <summary>
    /// Makes one component per branch, always in the order assault, bastion, harmony. Index i of
    /// each background array therefore names the same branch as index i of m_aoLevelsFillValue.
    /// </summary>
    private static T[] three<T>(Component _oParent) where T : Component
    {
        return new[] { HubScene.add<T>("assault", _oParent), HubScene.add<T>("bastion", _oParent), HubScene.add<T>("harmony", _oParent) };
    }

    [Fact]
    public void runesEquipWithinTheCircleAndSquareSlotsOfTheCrystalLevelAndAreSaved()
    {
        HubScene.boot(() => HubScene.crystalPrefab());
        CrystalData l_oCrystalData = HubScene.add<CrystalData>("crystalData");
        set(l_oCrystalData, "m_aoExperienceNeeded", new[] { 10, 20, 30 });
        set(l_oCrystalData, "m_iMaxLevel", 3);
        set(l_oCrystalData, "m_iMaxRuneLevel", 3);
        HubScene.add<MainMenuManager>("mainMenu");
        DataManager.SaveDataProgression.m_iCrystalLevel = 2;

        // The Mirror of Night screen: one circle slot and one square slot at crystal level 2
        MirrorOfNight l_oMirror = HubScene.add<MirrorOfNight>("mirrorOfNight");
        // All three items sit under this one transform, which is also handed to the screen as
        // m_oSkillParent.
        Transform l_oSkills = HubScene.child("skills", l_oMirror).transform;
        MirrorOfNightItem l_oFury = rune("rune_fury", eEarthglassSkillType.Circle, eEarthglassSkillBranch.Assault, l_oSkills);
        MirrorOfNightItem l_oGuard = rune("rune_guard", eEarthglassSkillType.Circle, eEarthglassSkillBranch.Bastion, l_oSkills);
        MirrorOfNightItem l_oCalm = rune("rune_calm", eEarthglassSkillType.Square, eEarthglassSkillBranch.Harmony, l_oSkills);
        set(l_oMirror, "m_oSkillParent", l_oSkills);
        set(l_oMirror, "m_oCommonRune", l_oFury);
        set(l_oMirror, "m_oCrystalUI", HubScene.add<CharacterInUI>("crystalUI", l_oMirror));
        set(l_oMirror, "m_oCloseButton", HubScene.add<CursorTarget>("close", l_oMirror));
        set(l_oMirror, "m_oUnequipNoRestrictionRunePopUp", HubScene.child("noRestriction", l_oMirror, false));
        set(l_oMirror, "m_oJewelRewardMarker", HubScene.child("jewelReward", l_oMirror));
        set(l_oMirror, "m_aoBackgroundFill", three<RectTransform>(l_oMirror));
        set(l_oMirror, "m_aoBackgroundImage", three<Image>(l_oMirror));
        set(l_oMirror, "m_aoBackgroundFillTop", new[] { HubScene.child("assaultTop", l_oMirror), HubScene.child("bastionTop", l_oMirror), HubScene.child("harmonyTop", l_oMirror) });
        set(l_oMirror, "m_aoLevelsFillValue", new[] { 0f, 5f, 10f });
        l_oMirror.m_oLevelTMP = HubScene.add<TextMeshProUGUI>("level", l_oMirror);
        l_oMirror.m_oRunesSelectedSquareTMP = HubScene.add<TextMeshProUGUI>("squares", l_oMirror);
        l_oMirror.m_oRunesSelectedCircleTMP = HubScene.add<TextMeshProUGUI>("circles", l_oMirror);
        l_oMirror.m_oCrystalExpTMP = HubScene.add<TextMeshProUGUI>("experience", l_oMirror);
        l_oMirror.m_oEndRunCrystalExpBarFill = HubScene.add<GraphicPropertyOverrideFloat>("bar", l_oMirror);

        // Its state under the tower, opened by the tower's runes button
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        // Builds the hub's tower screen state; its parent object stays inactive until every
        // component below is attached.
        HubScreenState l_oTower = HubScene.hub(out State l_oStartRun);
        set(l_oTower.transform.parent.gameObject.AddComponent<SetCurrentMirrorOfNight>(), "m_oMirrorOfNight", l_oMirror);
        State l_oIdle = l_oTower.transform.Find("towerIdle").GetComponent<State>();
        State l_oRunes = HubScene.add<State>("runes", l_oTower);
        set(l_oRunes.gameObject.AddComponent<MainMenuPrepareRunesScreenTimedEvent>(), "m_oMirrorOfNightState", l_oMirror);
        l_oRunes.gameObject.AddComponent<UpdateRunesScreen>().m_oNextState = l_oIdle;
        set(l_oTower, "m_oCrystalRuneState", l_oRunes);
        // Activating the parent only now means each added component starts with its fields already
        // written. The two frames let that startup run before the click.
        l_oTower.transform.parent.gameObject.SetActive(true);
        EngineLoop.runFrames(2);
        // The runes button is read from the tower's field by name. One frame after the click, the
        // runes state has prepared the screen.
        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oCrystalRunesButton"));
        EngineLoop.runFrame();
        // The stored crystal level 2 shows as "3" on the screen.
        Assert.Equal("3", l_oMirror.m_oLevelTMP.text);

        HubScene.click(l_oFury.m_oCursorSelect);
        Assert.True(l_oFury.isEquipped());
        // With the single circle slot taken, the circle counter reads 0.
        Assert.Equal("0", l_oMirror.m_oRunesSelectedCircleTMP.text);

        // A second circle rune is beyond the one circle slot: refused
        HubScene.click(l_oGuard.m_oCursorSelect);
        Assert.False(l_oGuard.isEquipped());

        HubScene.click(l_oCalm.m_oCursorSelect);
        // The saved list follows the order of equipping; the refused circle rune never enters it.
        Assert.Equal(new[] { "rune_fury", "rune_calm" }, DataManager.SaveDataProgression.m_asCrystalRunesEquippedIDs);

        // Unequipping the circle rune frees its slot for the other one
        HubScene.click(l_oFury.m_oCursorSelect);
        HubScene.click(l_oGuard.m_oCursorSelect);
        // Unequipping drops fury from the list, so calm moves first and guard is appended at the
        // end. With guard in the slot, the circle counter is back at 0.
        Assert.Equal(new[] { "rune_calm", "rune_guard" }, DataManager.SaveDataProgression.m_asCrystalRunesEquippedIDs);
        Assert.Equal("0", l_oMirror.m_oRunesSelectedCircleTMP.text);

        // Closing hands over to the next state set on UpdateRunesScreen, so idle is enabled and
        // the runes state is left.
        HubScene.click((CursorTarget)HubScene.get(l_oMirror, "m_oCloseButton"));
        Assert.True(l_oIdle.enabled);
        Assert.False(l_oRunes.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
