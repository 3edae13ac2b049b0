/*
 * Places radius zones in the node's sub-scene, starts the combat, and moves a hero into a zone or
 * shoves the bandit, then checks the results. The zone helper builds each zone as a game entity
 * with UI, a components container holding its radius shape, and a Zone that filters for characters
 * and carries its type and on-enter modifiers. One test also sets rainy weather and checks its
 * accuracy penalty on every fighter before checking the poison. The others check the fall into a
 * hole and a bandit pushed over a precipice to its death.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CombatZonesTests : GameTest
{
    // A zone the level designer placed in the node's sub-scene: its shape and what it gives to who enters it.
    private static void zone(CombatScene _oScene, eZoneType _eType, Vector3 _vPosition, float _fRadius, params ImpassModifier[] _aoOnEnter)
    {
        // The object stays inactive until every field is set, so its components wake on a complete
        // zone.
        GameObject l_oObject = CombatScene.child(_oScene.m_oSubScene.m_oSceneZonesTransform, "zone", false);
        GameEntity l_oZone = l_oObject.AddComponent<GameEntity>();
        l_oZone.transform.position = _vPosition;
        l_oZone.m_oElementUI = CombatScene.add<GameEntityUI>(l_oZone, "UI");
        CombatScene.fill(l_oZone.m_oElementUI, l_oZone.m_oElementUI.transform, 2);
        GameObject l_oComponents = CombatScene.child(l_oZone, "Components");
        set(l_oZone, "m_oComponentsContainer", l_oComponents.transform);
        l_oZone.m_oShapeC = CombatScene.add<EShape>(l_oComponents, "Shape");
        // The zone's reach is a radius shape of the given size around its position.
        l_oZone.m_oShapeC.m_oShape = new ShapeRadius { m_fCharacterRadius = _fRadius };
        Zone l_oZoneC = l_oZone.gameObject.AddComponent<Zone>();
        l_oZoneC.m_oPerksTransform = CombatScene.child(l_oZone, "Perks").transform;
        l_oZoneC.m_oVisualsContainer = CombatScene.child(l_oZone, "Visuals").transform;
        // Only characters are affected by the zone.
        l_oZoneC.m_aoTargetFilters.Add(new SkillTargetFilterList(eSkillTargetFilter.CHARACTER));
        l_oZoneC.m_eZoneType = _eType;
        l_oZoneC.m_aoModifiersOnEnter.AddRange(_aoOnEnter);
        l_oObject.SetActive(true);
    }

    [Fact]
    public void theNodesRainReachesEveryFighterAndAHeroWalkingIntoAPoisonZoneIsPoisonedAtItsNextTurn()
    {
        CombatScene l_oScene = CombatScene.build();
        set(SceneSingleton<WeatherManager>.Instance, "m_aoRainyModifiers", new List<ImpassModifier> { new ImpassEffect(eModifierStat.Accuracy100) { m_fValue = -0.2f } });
        // Rain is the first weather entry, with a probability of 1.
        l_oScene.m_oSubScene.m_aoRandomWeather[0] = new ProbabilityPair<eWeather>(eWeather.Rainy, 1f);
        // Poison deals 1 damage per tick.
        SceneSingleton<CommonStats>.Instance.m_fDamagePoison = 1f;
        // An oil puddle at x -3 with radius 1.5 that poisons whoever enters for 2 turns.
        zone(l_oScene, eZoneType.OilPuddle, new Vector3(-3f, 0f, 0f), 1.5f, new ImpassStatus(eStatus.Poisoned, 2) { m_eDurationType = eDurationType.Turns });
        l_oScene.start();
        CombatManager l_oCombat = l_oScene.m_oCombat;
        Assert.True(SceneSingleton<WeatherManager>.Instance.isRainy());
        // Every living fighter carries the rain penalty of -0.2, checked to 3 decimals.
        Assert.All(l_oCombat.getAllAliveTargets(), e => Assert.Equal(-0.2f, e.m_oModifiers.getEffectValue(eModifierStat.Accuracy100), 3));

        GameEntity l_oFighter = l_oCombat.getCurrentTeam().getSelectedActor();
        Assert.False(l_oFighter.m_oModifiers.hasStatus(eStatus.Poisoned));
        l_oScene.pointAt(new Vector2(-3f, 0f));
        EngineLoop.hold("UINum1");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(300);
        // The walk ends inside the zone, so the poison is applied on entry.
        Assert.True(l_oFighter.m_oModifiers.hasStatus(eStatus.Poisoned));
        GameEntity l_oArcher = l_oCombat.getAllAllies()[2];
        float l_fLife = l_oFighter.m_oCombat.m_fCurrentLife + l_oArcher.m_oCombat.m_fCurrentLife;
        EngineLoop.hold("UIRandom");
        // These 420 frames cover the bandit's whole turn and the start of the heroes' next turn.
        EngineLoop.runFrames(420);
        Assert.True(l_oCombat.getCurrentTeam().m_bHumanTeam);
        // The bandit's two stabs, then the poison at the heroes' turn start
        Assert.Equal(l_fLife - 2 * 4f - 1f, l_oFighter.m_oCombat.m_fCurrentLife + l_oArcher.m_oCombat.m_fCurrentLife);
        // The 2-turn poison is still on after its first tick.
        Assert.True(l_oFighter.m_oModifiers.hasStatus(eStatus.Poisoned));
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aHeroWalkingIntoAHoleFallsHurtsAndStaysUnderground()
    {
        CombatScene l_oScene = CombatScene.build();
        zone(l_oScene, eZoneType.Hole, new Vector3(-3f, 0f, 0f), 1.5f);
        l_oScene.start();
        GameEntity l_oFighter = l_oScene.m_oCombat.getCurrentTeam().getSelectedActor();
        l_oScene.pointAt(new Vector2(-3f, 0f));
        EngineLoop.hold("UINum1");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(300);
        // The fighter's 20 life is reduced by the falling damage set in CommonStats.
        Assert.Equal(20f - SceneSingleton<CommonStats>.Instance.m_fDamageFallingHole, l_oFighter.m_oCombat.m_fCurrentLife);
        Assert.Equal(eSituations.InHole, l_oFighter.m_eSituations);
        Assert.Equal(EMachine.Underground, l_oFighter.m_oMachine.getActiveState().name);
        // Falling into the hole leaves the fighter with no AP.
        Assert.Equal(0, l_oFighter.m_oCombat.getActionPointsLeft());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aBanditShovedOffTheEdgeFallsToItsDeathAndTheHeroesWin()
    {
        CombatScene l_oScene = CombatScene.build();
        // The precipice is a zone at z 7.5 with radius 2.
        zone(l_oScene, eZoneType.Precipice, new Vector3(0f, 0f, 7.5f), 2f);
        CommonStats l_oStats = SceneSingleton<CommonStats>.Instance;
        l_oStats.m_oPushThrowTable = new PushThrowTable();
        // The single row of the table gives a 3-unit push and 1 damage, at a strength-difference
        // value of -100.
        l_oStats.m_oPushThrowTable.m_aoRows.Add(new PushThrowTable.Row { m_fStrengthDifference = -100f, m_fPushDistance = 3f, m_fDamage = 1f });
        // The fighter's slash shoves instead
        ((Skill)l_oScene.m_oHeroPrefab.m_oSkills.m_aoInitialSkills.getRewards()[0]).GetComponentInChildren<SkillAction>(true).m_aoActions[0].m_eActionTypeCombat = eActionTypeCombat.STUMBLE;
        l_oScene.start();
        GameEntity l_oBandit = l_oScene.m_oCombat.getAllEnemies()[0];

        EngineLoop.hold("UINum2");
        EngineLoop.runFrames(3);
        l_oScene.pointAt(l_oBandit);
        EngineLoop.runFrames(2);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(240);
        // The push deals only 1 of the bandit's 10 life, so the death comes from the fall.
        Assert.False(l_oBandit.m_oCombat.isAlive());
        Assert.False(l_oScene.m_oCombat.isInCombat());
        Assert.True(l_oScene.m_oCombat.m_oCombatData.m_bVictoryOrDefeat);
        Assert.Empty(EngineLoop.exceptions);
    }
}
