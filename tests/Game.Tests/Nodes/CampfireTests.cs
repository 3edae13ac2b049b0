/*
 * Tests camp nights. Static builders make the combat UI's campfire objects and the spots round the
 * fire, then chain the night's states: PrepareCampfire, InitSkills, Skills, LightFire, Events,
 * Dinner, Blight, Dawn, End. A RemoveCharacters state branches off Skills and returns to it.
 * night() adds managers, an act with a starting risk, a crystal, two fighters, wood and food, then
 * starts the machine and checks that it waits in Skills. Each test clicks add-wood, sleep, event
 * or skill targets and runs frames, then checks materials, hunger, blight, members and the time of
 * day. Because night() sets the static NodeInfoMap, each test that calls it sets it back to null
 * at the end. The last test drives GameplayManager's time of day alone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static NodeScene;

public class CampfireTests : GameTest
{
    /// <summary>
    /// Adds behavior T to the named State child of the machine and returns the behavior. Callers
    /// use GetComponent&lt;State&gt;() on it to wire transitions between steps.
    /// </summary>
    private static T step<T>(Component _oMachine, string _sName) where T : Behavior
    {
        return child<State>(_oMachine, _sName).gameObject.AddComponent<T>();
    }

    // A skill prefab (kept out of the scene) whose one step does one action outside combat
    private static Skill actionSkill(string _sID, eActionTypeNotCombat _eAction, emItem _eMaterial, int _iAmount)
    {
        // The parent is inactive and the skill disabled, so none of the skill's components run
        // where it is built.
        GameObject l_oPrefabs = new GameObject("Prefabs");
        l_oPrefabs.SetActive(false);
        Skill l_oSkill = child<Skill>(l_oPrefabs.transform, _sID);
        l_oSkill.ID = _sID;
        l_oSkill.m_bProcessAllChildren = true;
        l_oSkill.enabled = false;
        GameObject l_oStep = child(l_oSkill, "Step");
        l_oStep.AddComponent<SequencedState>();
        StepAction l_oAction = l_oStep.AddComponent<StepAction>();
        l_oAction.m_sTargetsReceiver = "self";
        l_oAction.m_oSkillAction = l_oStep.AddComponent<SkillAction>();
        // An out-of-combat action on the user ("self"). m_fValue and the privately set m_fValueMax
        // both take the amount. For example, thieves with 2 take exactly two food in the risk
        // test.
        SkillAction.Action l_oMaterials = new SkillAction.Action { m_bActionCombatOrNot = false, m_eActionTypeNotCombat = _eAction, m_eMaterial = _eMaterial, m_fValue = _iAmount };
        set(l_oMaterials, "m_fValueMax", (float)_iAmount);
        l_oAction.m_oSkillAction.m_aoActions.Add(l_oMaterials);
        return l_oSkill;
    }

    // What the game scene holds for a camp night: the combat UI's campfire objects (sleep, extra wood, a spot's actions each), the campfire, the damage numbers, the blight event
    internal static CombatUI campfireInGameScene()
    {
        CombatUI l_oCombatUI = fill(inactive<CombatUI>());
        l_oCombatUI.m_oCampfireSleepButton = button(null, "Sleep");
        l_oCombatUI.m_oAddWoodButton = button(null, "AddWood").gameObject;
        l_oCombatUI.m_aoStatusKeyWordsUI.Add(new CombatUI.StatusKeywordUI { m_eKeyword = eStatus.Blighted });
        // Reuses the Campfire singleton when one exists, otherwise makes one, so the campfire is
        // not duplicated.
        fill(SceneSingleton<Campfire>.Instance ?? inactive<Campfire>());
        DamageManager l_oDamage = fill(inactive<DamageManager>());
        l_oDamage.m_oStatusFX = fill(child<StatusNumbersUI>(l_oDamage, "StatusFX"));
        l_oDamage.m_oBlightedStatusFX = fill(child<StatusNumbersUI>(l_oDamage, "BlightFX"));
        inactive<RunStateMachine>();
        // Four action containers, each with one action UI that has a rarity, a pip in its generic
        // action-point container and a CursorTarget selecting its own object. The skill tests
        // click container 0, action 0 through getCT.
        for (int i = 0; i < 4; i++)
        {
            CampfireActionsContainer l_oActions = fill(child<CampfireActionsContainer>(l_oCombatUI, "actions" + i));
            l_oCombatUI.m_aoCampfireActionsContainer.Add(l_oActions);
            CampfireActionUI l_oAction = fill(child<CampfireActionUI>(null, "action" + i));
            l_oAction.m_aoRarities.Add(fill(child<RarityUI>(l_oAction, "Rarity")));
            child<UnityEngine.UI.Image>(l_oAction.m_oGenericActionPointContainer, "pip");
            l_oAction.gameObject.AddComponent<CursorTarget>().m_goSelectableTarget = l_oAction.gameObject;
            l_oActions.m_aoCampfireActions.Add(l_oAction);
        }
        // The blight event is a skill that is never activated; it only has to exist when the
        // night's Blight state raises blight.
        SceneSingleton<CommonStats>.Instance.m_oStatusBlight100Event = new ImpassOnEventSkill { m_oSkill = inactive<Skill>() };
        return l_oCombatUI;
    }

    // A campfire scene's spots round the fire (in its sub-scene) and its night state by state under _oFlow; gives the night's last state, its first in _oFirst
    internal static State campfireNight(SubScene _oSubScene, Component _oFlow, out State _oFirst)
    {
        // Stored privately in the sub-scene as the human team's campfire spawn point. Each of the
        // four spots gets a follower child.
        Transform l_oSpawns = child(_oSubScene, "CampfireSpawns").transform;
        set(_oSubScene, "m_oHumanTeamSpawnPointCampfire", l_oSpawns);
        for (int i = 0; i < 4; i++)
        {
            child(child(l_oSpawns, "spot" + i).transform, "follower");
        }
        child<CampfirePosition>(_oSubScene, "Fire");

        // Each step is a State child of _oFlow carrying its behavior; only Skills also gets
        // StartCampfireSkills.
        PrepareCampfire l_oPrepare = step<PrepareCampfire>(_oFlow, "PrepareCampfire");
        InitCampfireSkills l_oInit = step<InitCampfireSkills>(_oFlow, "InitSkills");
        UpdateCampfireSkills l_oSkills = step<UpdateCampfireSkills>(_oFlow, "Skills");
        l_oSkills.gameObject.AddComponent<StartCampfireSkills>();
        UpdateCampfireLightFire l_oFire = step<UpdateCampfireLightFire>(_oFlow, "LightFire");
        UpdateCampfireEvents l_oEvents = step<UpdateCampfireEvents>(_oFlow, "Events");
        UpdateCampfireDinnerTime l_oDinner = step<UpdateCampfireDinnerTime>(_oFlow, "Dinner");
        UpdateCampfireAddCorruption l_oBlight = step<UpdateCampfireAddCorruption>(_oFlow, "Blight");
        UpdateCampfireDawn l_oDawn = step<UpdateCampfireDawn>(_oFlow, "Dawn");
        // Skills can send the night to RemoveCharacters, which ends back in Skills. The recruit
        // test goes through it when the party is over its limit.
        State l_oRemove = child<State>(_oFlow, "RemoveCharacters");
        set(l_oRemove.gameObject.AddComponent<UpdateRemoveCharacters>(), "m_oOnEndState", l_oSkills.GetComponent<State>());
        set(l_oSkills, "m_oRemoveCharactersState", l_oRemove);
        State l_oEnd = child<State>(_oFlow, "End");
        // End carries EndCampfire and FinishCampfire; the tests treat End being enabled as the
        // night having finished.
        l_oEnd.gameObject.AddComponent<EndCampfire>();
        l_oEnd.gameObject.AddComponent<FinishCampfire>();
        // Links every step's next state in order. InitSkills and Skills take theirs through
        // private fields.
        l_oPrepare.m_oNextState = l_oInit.GetComponent<State>();
        set(l_oInit, "m_oTransitionTo", l_oSkills.GetComponent<State>());
        set(l_oSkills, "m_oNextState", l_oFire.GetComponent<State>());
        l_oFire.m_oNextState = l_oEvents.GetComponent<State>();
        l_oEvents.m_oNextState = l_oDinner.GetComponent<State>();
        l_oDinner.m_oNextState = l_oBlight.GetComponent<State>();
        l_oBlight.m_oNextState = l_oDawn.GetComponent<State>();
        l_oDawn.m_oNextState = l_oEnd;
        _oFirst = l_oPrepare.GetComponent<State>();
        return l_oEnd;
    }

    // The campfire scene with two heroes and the crystal, and its night state by state, entered as ToCampfireTimedEvent leaves it (the day not yet counted); gives the night's last state
    private static State night(int _iWood, int _iFood, float _fInitialRisk, out CombatUI _oCombatUI, out PartyCharacterData[] _aoHeroes, Skill _oGenericSkill = null)
    {
        managers();
        hud();
        CombatUI l_oCombatUI = _oCombatUI = campfireInGameScene();
        // Added before the machine starts, so the skill is in the campfire's generic skills when
        // the night's first states run.
        if (_oGenericSkill != null)
        {
            SceneSingleton<Campfire>.Instance.m_aoGenericSkills.Add(_oGenericSkill);
        }
        fill(inactive<SoundManager>());
        ActManager l_oActs = inactive<ActManager>();
        // One act holding the starting risk; the first test passes 0.3 and expects the UI to read
        // "30%".
        l_oActs.m_aoActs.Add(new ActManager.ActClass { m_eAct = eActs.First, m_fInitialBadRisk = _fInitialRisk });
        l_oActs.setCurrentAct(eActs.First);
        MapManager l_oMap = inactive<MapManager>();
        l_oMap.m_oMapParty = child<MapParty>(l_oMap, "Party");
        Team l_oTeam = inactive<Team>();
        l_oTeam.m_bHumanTeam = true;
        SceneSingleton<CombatManager>.Instance.m_oTeamPrefab = l_oTeam;
        // A static map; tests that call night() set it back to null at their end.
        NodeInfo.NodeInfoMap = ScriptableObject.CreateInstance<NodeInfoSO>();

        SubScene l_oSubScene = inactive<SubScene>();
        fill(l_oSubScene).m_oLightConfiguration = fill(l_oSubScene.m_oLightConfiguration);
        foreach (string l_sLight in new[] { "morning", "noon", "evening", "night" })
        {
            l_oSubScene.m_oLightConfiguration.m_aoLights.Add(new LightConfiguration { m_sName = l_sLight, m_oGameObject = child<Light>(l_oSubScene.m_oLightConfiguration, l_sLight).gameObject });
        }
        l_oSubScene.m_oLightConfiguration.m_oWaterLakeMaterial = new Material((Shader)null);
        StateMachine l_oNight = inactive<StateMachine>();
        // Built on an inactive machine; the sub-scene is activated only after its spots and lights
        // exist.
        State l_oEnd = campfireNight(l_oSubScene, l_oNight, out _);
        l_oSubScene.gameObject.SetActive(true);

        // The crystal plus two fighters make three camp members, as the first test expects.
        DataManager.SaveDataRun.addCharacter(PartyCharacterData.createCharacter(crystal(), true, true));
        GameEntity l_oFighter = hero("hero_fighter");
        PartyCharacterData[] l_aoHeroes = _aoHeroes = new[] { PartyCharacterData.createCharacter(l_oFighter, true, true), PartyCharacterData.createCharacter(l_oFighter, true, true) };
        DataManager.SaveDataRun.addCharacter(l_aoHeroes[0]);
        DataManager.SaveDataRun.addCharacter(l_aoHeroes[1]);
        GameCommon.CurrentRun.addMaterials(emItem.Wood, _iWood);
        GameCommon.CurrentRun.addMaterials(emItem.Food, _iFood);
        // From Night, advanceTimeOfDay(true) keeps Night and day 1, as the last test shows, so the
        // night starts with the day not yet counted.
        DataManager.SaveDataRun.m_eTimeOfDay = eTimeOfDay.Night;
        SceneSingleton<GameplayManager>.Instance.advanceTimeOfDay(true);

        l_oNight.gameObject.SetActive(true);
        // Three frames bring the night to Skills; any exceptions caught by EngineLoop become the
        // failure message.
        EngineLoop.runFrames(3);
        Assert.True(l_oNight.GetComponentInChildren<UpdateCampfireSkills>().isEnabledAndRunning(), string.Join("\n", EngineLoop.exceptions));
        return l_oEnd;
    }

    [Fact]
    public void aCampfireNightTakesExtraWoodOnAClickBurnsItsWoodFeedsTheHeroesAddsBlightAndTheNextMorningComes()
    {
        State l_oEnd = night(5, 1, 0.3f, out CombatUI l_oCombatUI, out PartyCharacterData[] l_aoHeroes);
        Campfire l_oCampfire = SceneSingleton<Campfire>.Instance;
        Assert.Equal("30%", l_oCombatUI.m_sRisk.text);
        Assert.Equal(3, l_oCampfire.m_aoMembers.Count);
        Assert.True(SceneSingleton<GameplayManager>.Instance.isCampingTime());

        // One click moves one wood from the run to the fire: campfire 1, run 5 - 1 = 4.
        click(l_oCombatUI.m_oAddWoodButton.GetComponent<CursorTarget>());
        Assert.Equal(1, l_oCampfire.getWood());
        Assert.Equal(4, GameCommon.CurrentRun.getMaterialQuantity(emItem.Wood));

        click(l_oCombatUI.m_oCampfireSleepButton);
        EngineLoop.runFrames(600);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oEnd.enabled);
        // During the night three more wood move to the fire: campfire 4, run 1.
        Assert.Equal(4, l_oCampfire.getWood());
        Assert.Equal(1, GameCommon.CurrentRun.getMaterialQuantity(emItem.Wood));
        Assert.Equal(0, GameCommon.CurrentRun.getMaterialQuantity(emItem.Food));
        // The one food feeds one hero only. OrderBy with false first puts HUNGRY before OK,
        // whichever hero ate.
        Assert.Equal(new[] { eStatusHunger.HUNGRY, eStatusHunger.OK }, System.Array.ConvertAll(l_aoHeroes, h => h.m_eStatusHunger).OrderBy(h => h == eStatusHunger.OK));
        Assert.All(l_aoHeroes, h => Assert.Equal(l_oCampfire.m_fCorruptionAdded, h.m_fBlight));
        Assert.False(SceneSingleton<GameplayManager>.Instance.isCampingTime());
        Assert.Equal(eTimeOfDay.Morning, DataManager.SaveDataRun.m_eTimeOfDay);
        // Dawn brings Morning and day 2, and the HUD's day text ends in the numeral " II".
        Assert.Equal(2, DataManager.SaveDataRun.m_iDay);
        Assert.EndsWith(" II", SceneSingleton<ManagementUI>.Instance.m_oDayText.text);
        NodeInfo.NodeInfoMap = null;
    }

    [Fact]
    public void theDinnerTakesAHungryHeroBackToFedAndAStarvingOneToHungry()
    {
        State l_oEnd = night(0, 2, 0f, out CombatUI l_oCombatUI, out PartyCharacterData[] l_aoHeroes);
        // Two food for two heroes: each moves one step, HUNGRY to OK and STARVING to HUNGRY, and
        // the food ends at 0.
        l_aoHeroes[0].m_eStatusHunger = eStatusHunger.HUNGRY;
        l_aoHeroes[1].m_eStatusHunger = eStatusHunger.STARVING;

        click(l_oCombatUI.m_oCampfireSleepButton);
        EngineLoop.runFrames(600);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oEnd.enabled);
        Assert.Equal(0, GameCommon.CurrentRun.getMaterialQuantity(emItem.Food));
        Assert.Equal(new[] { eStatusHunger.OK, eStatusHunger.HUNGRY }, System.Array.ConvertAll(l_aoHeroes, h => h.m_eStatusHunger));
        NodeInfo.NodeInfoMap = null;
    }

    [Fact]
    public void aRiskyNightDrawsARiskEventWhoseSkillPlaysAfterItsContinueButton()
    {
        State l_oEnd = night(0, 4, 1f, out CombatUI l_oCombatUI, out PartyCharacterData[] l_aoHeroes);
        l_oCombatUI.m_oCampfireDarkEventContinueButton = button(null, "Continue");
        SceneSingleton<SoundManager>.Instance.m_oDarkEventSound = ScriptableObject.CreateInstance<SoundUnit>();

        // A dark event of the campfire prefab: thieves take two food
        CampfireEvent l_oEvent = child<CampfireEvent>(SceneSingleton<Campfire>.Instance, "ThievesEvent");
        l_oEvent.m_sI2Key = "thieves";
        l_oEvent.m_oSkill = actionSkill("thieves", eActionTypeNotCombat.CONSUME_MATERIALS, emItem.Food, 2);
        // With the act's risk at 1, this event with no conditions is drawn in the test. Its skill
        // does not play until Continue, so food is still 4 while the panel is shown.
        l_oEvent.m_oChanceToHappen = 0.8f;
        l_oEvent.m_aoConditions = new List<CampfireEventCondition>();
        SceneSingleton<Campfire>.Instance.m_aoRiskEvents.Add(l_oEvent);

        click(l_oCombatUI.m_oCampfireSleepButton);
        EngineLoop.runFrames(200);
        Assert.True(l_oCombatUI.m_oCampfireEvent.activeSelf, string.Join("\n", EngineLoop.exceptions));
        Assert.Equal(4, GameCommon.CurrentRun.getMaterialQuantity(emItem.Food));

        click(l_oCombatUI.m_oCampfireDarkEventContinueButton);
        EngineLoop.runFrames(600);
        Assert.Empty(EngineLoop.exceptions);
        Assert.False(l_oCombatUI.m_oCampfireEvent.activeSelf);
        Assert.True(l_oEnd.enabled);
        // The thieves take 2 of the 4 food and dinner eats the other 2, so food ends at 0 with
        // both heroes OK.
        Assert.Equal(0, GameCommon.CurrentRun.getMaterialQuantity(emItem.Food));
        Assert.All(l_aoHeroes, h => Assert.Equal(eStatusHunger.OK, h.m_eStatusHunger));
        NodeInfo.NodeInfoMap = null;
    }

    [Fact]
    public void aClickOnAGenericCampfireSkillPlaysItAndSpendsTheGenericPoint()
    {
        Skill l_oForage = actionSkill("forage", eActionTypeNotCombat.CREATE_MATERIALS, emItem.Food, 2);
        l_oForage.m_bGenericCampfireSkill = true;
        l_oForage.m_iActionPoints = 1;
        night(0, 0, 0f, out CombatUI l_oCombatUI, out _, l_oForage);
        Campfire l_oCampfire = SceneSingleton<Campfire>.Instance;
        // The forage skill costs one point and the camp has one generic point, so one use leaves
        // 0.
        Assert.Equal(1, l_oCampfire.GenericActionPointsLeftCampfire);
        CampfireActionUI l_oAction = l_oCombatUI.m_aoCampfireActionsContainer[0].m_aoCampfireActions[0];
        Assert.Equal("forage", l_oAction.m_oSkill.ID);

        click(l_oAction.getCT(), 10);
        Assert.Empty(EngineLoop.exceptions);
        // The skill creates two food from zero; after it plays, the campfire has no current skill.
        Assert.Equal(2, GameCommon.CurrentRun.getMaterialQuantity(emItem.Food));
        Assert.Equal(0, l_oCampfire.GenericActionPointsLeftCampfire);
        Assert.Null(l_oCampfire.CurrentSkill);
        NodeInfo.NodeInfoMap = null;
    }

    [Fact]
    public void aRecruitingCampfireSkillPastThePartyLimitBringsARecruitThenTheClickedAdventurerLeavesTheCampAndTheParty()
    {
        Skill l_oCall = actionSkill("call_for_help", eActionTypeNotCombat.RECRUIT, emItem.None, 0);
        l_oCall.m_bGenericCampfireSkill = true;
        State l_oEnd = night(0, 0, 0f, out CombatUI l_oCombatUI, out PartyCharacterData[] l_aoHeroes, l_oCall);
        // The HUD's removal screen; the common stats (party limit, skill pools) and shakes a hero taken out of the camp reads
        removeScreen(SceneSingleton<ManagementUI>.Instance);
        // With the limit at 3 including the crystal, the party is already full, so a recruit
        // forces a removal.
        fill(SceneSingleton<CommonStats>.Instance).m_iMaxCharactersIncludingCrystal = 3;
        inactive<ShakeManager>();
        GameEntity l_oRanger = hero("hero_ranger");
        l_oRanger.m_oHero.m_eAdventurerClass = (eAdventurerClass)2;
        DataManager.SaveDataProgression.m_aeClassesUnlocked.Add(l_oRanger.m_oHero.m_eAdventurerClass);
        Adventurer l_oRecruit = inactive<Adventurer>();
        l_oRecruit.m_oEntity = l_oRanger;
        // The recruit pool holds only the ranger, so the recruit skill brings that adventurer as
        // the fourth character at index 3.
        SceneSingleton<RecruitManager>.Instance.m_aoRecruitItems = new List<Adventurer> { l_oRecruit };

        click(l_oCombatUI.m_aoCampfireActionsContainer[0].m_aoCampfireActions[0].getCT(), 10);
        Assert.Empty(EngineLoop.exceptions);
        Assert.Equal(4, DataManager.SaveDataRun.m_aoCharacters.Count);
        Assert.Equal("hero_ranger", DataManager.SaveDataRun.m_aoCharacters[3].EntityPrefab.ID);
        Assert.Equal(4, SceneSingleton<Campfire>.Instance.m_aoMembers.Count);
        RemoveCharacter[] l_aoButtons = SceneSingleton<ManagementUI>.Instance.m_oRemoveCharactersButtonContainer.GetComponentsInChildren<RemoveCharacter>();
        // Three removal buttons for the four members; clicking the first removes heroes[0] from
        // the camp and, by the night's end, from the saved party.
        Assert.Equal(3, l_aoButtons.Length);

        click(l_aoButtons[0].Target);
        Assert.Equal(3, SceneSingleton<Campfire>.Instance.m_aoMembers.Count);
        click(l_oCombatUI.m_oCampfireSleepButton);
        EngineLoop.runFrames(600);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oEnd.enabled);
        Assert.Equal(3, DataManager.SaveDataRun.m_aoCharacters.Count);
        Assert.DoesNotContain(l_aoHeroes[0], DataManager.SaveDataRun.m_aoCharacters);
        NodeInfo.NodeInfoMap = null;
    }

    [Fact]
    public void mapMovesWalkTheDayToNightWhereItStaysUntilTheCampWhichLeavesTheDayToTheNightsEnd()
    {
        GameplayManager l_oGameplay = new GameObject("GameplayManager").AddComponent<GameplayManager>();
        new GameObject("DataManager").AddComponent<DataManager>().createEmptySaveData();
        // The campfires left for 4 and 8 are 1 and 2.
        Assert.Equal(1, l_oGameplay.getCampfiresLeft(4));
        Assert.Equal(2, l_oGameplay.getCampfiresLeft(8));
        Assert.False(l_oGameplay.isCampingTime());
        // Each move without camping advances the time once, and at Night a further move keeps
        // Night, so the fourth move still reads Night.
        foreach (eTimeOfDay l_eTime in new[] { eTimeOfDay.Noon, eTimeOfDay.Evening, eTimeOfDay.Night, eTimeOfDay.Night })
        {
            l_oGameplay.advanceTimeOfDay(false);
            Assert.Equal(l_eTime, DataManager.SaveDataRun.m_eTimeOfDay);
        }
        Assert.True(l_oGameplay.isCampingTime());
        Assert.Equal(1, l_oGameplay.getCampfiresLeft(1));

        // Camping from Night keeps Night and day 1; the day is counted only at the night's end.
        l_oGameplay.advanceTimeOfDay(true);
        Assert.Equal(eTimeOfDay.Night, DataManager.SaveDataRun.m_eTimeOfDay);
        Assert.Equal(1, DataManager.SaveDataRun.m_iDay);
    }
}
