/*
 * Checks combat rules in a scene built and started per test. The bandit is the first enemy and the
 * fighter is the ally at index 1, attacking with its first skill's action (slash). hit resets the
 * bandit to 10 life, seeds the node's random stream, applies the action, and returns the result
 * with the damage dealt. Other tests change statuses, armour, covers, death wards and the
 * crystal's life, often running frames so the turn logic plays out. Each test ends by checking
 * that EngineLoop caught no exception.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatRulesTests : GameTest
{
    /// <summary>
    /// Built by the constructor, so each test gets its own scene and its own prefab.
    /// </summary>
    private readonly CombatScene m_oScene;
    private readonly GameEntity m_oFighter, m_oBandit;

    public CombatRulesTests()
    {
        m_oScene = CombatScene.build();
        m_oScene.start();
        m_oFighter = m_oScene.m_oCombat.getAllAllies()[1];
        m_oBandit = m_oScene.m_oCombat.getAllEnemies()[0];
    }

    /// <summary>
    /// The fighter's first skill. Its SkillAction sits on a child of the skill object.
    /// </summary>
    private SkillAction slash()
    {
        return m_oFighter.m_oSkills.getSkills()[0].GetComponentInChildren<SkillAction>();
    }

    // The fighter's slash (6) on the bandit with the given accuracy, from the node's random stream at the given seed
    private (eActionResult, float) hit(float _fAccuracy, int _iSeed)
    {
        // The same seed gives the same rolls, which is what makes two hit calls with equal
        // arguments give equal results.
        RandomUtils.initializeSeed("NODE", _iSeed);
        m_oBandit.m_oCombat.setLife(10);
        SkillAction l_oAction = slash();
        l_oAction.m_fAccuracy = _fAccuracy;
        l_oAction.applyToTarget(m_oFighter, m_oBandit, m_oFighter.getPosition(), false);
        (eActionResult, float) l_oResult = (l_oAction.getActionResult(), 10f - m_oBandit.m_oCombat.m_fCurrentLife);
        // Clears the calculated state so the next call works the hit out again.
        l_oAction.setNotCalculated();
        return l_oResult;
    }

    /// <summary>
    /// calculateTarget works out the chance on the target's ECombat, and it is read from the
    /// private m_fHitChance by reflection.
    /// </summary>
    private static float previewHitChance(SkillAction _oAction, GameEntity _oPerformer, GameEntity _oTarget)
    {
        _oAction.calculateTarget(_oPerformer, _oTarget, false);
        return (float)typeof(ECombat).GetField("m_fHitChance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_oTarget.m_oCombat);
    }

    /// <summary>
    /// On seed 3, accuracy 0 misses and deals 0. Accuracy 3 deals 9, which is 1.5 × slash's 6 and
    /// is the crit of the test name. Accuracy 0.99 hits plainly for 6. The loop then checks seeds 1
    /// to 5 at accuracy 0.6 for repeatable outcomes.
    /// </summary>
    [Fact]
    public void hitsAndCritsFollowAccuracyAndRepeatOnTheSameSeed()
    {
        Assert.Equal((eActionResult.MISS, 0f), hit(0f, 3));
        Assert.Equal((eActionResult.HIT, 9f), hit(3f, 3));
        Assert.Equal((eActionResult.HIT, 6f), hit(0.99f, 3));
        for (int i = 1; i < 6; i++)
        {
            Assert.Equal(hit(0.6f, i), hit(0.6f, i));
        }
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// Armour 2 lowers the 6 to 4. Temporary armour 3 lowers it to 3 and is used up, leaving 0.
    /// With pierce, the same 3 damage is dealt but the temporary armour stays at 3.
    /// </summary>
    [Fact]
    public void armourLowersTheDamageAndTemporaryArmourWearsUnlessPierced()
    {
        m_oBandit.m_oCombat.m_iArmor = 2;
        Assert.Equal((eActionResult.HIT, 4f), hit(0.99f, 3));
        m_oBandit.m_oCombat.m_iArmor = 0;
        m_oBandit.m_oCombat.addTemporaryArmor(3);
        Assert.Equal((eActionResult.HIT, 3f), hit(0.99f, 3));
        Assert.Equal(0, m_oBandit.m_oCombat.getTemporaryArmor());
        m_oBandit.m_oCombat.addTemporaryArmor(3);
        // Set on slash's first action itself, so it holds for the hit call that follows.
        slash().getActions()[0].m_bPierce = true;
        Assert.Equal((eActionResult.HIT, 3f), hit(0.99f, 3));
        Assert.Equal(3, m_oBandit.m_oCombat.getTemporaryArmor());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void coverAgainstAnObstacleLowersTheHitChanceByItsDodgeOnce()
    {
        // Being covered adds Dodge100 of 0.3 through CommonStats, and Covered is the status that
        // reCalculateCovers hands out.
        ImpassEffect l_oDodge = new ImpassEffect { m_eStat = eModifierStat.Dodge100, m_fValue = 0.3f };
        SceneSingleton<CommonStats>.Instance.m_aoModifiersCovered.Add(l_oDodge);
        SceneSingleton<CommonStats>.Instance.m_oStatusCoveredFromObstacles = new ImpassStatus(eStatus.Covered);
        SkillAction l_oAction = slash();
        l_oAction.m_fAccuracy = 1f;
        // With accuracy 1 and no cover, the chance is 1.
        Assert.Equal(1f, previewHitChance(l_oAction, m_oFighter, m_oBandit));

        // The rock is a copy of the enemy prefab made into an OBJECT prop one unit forward of the
        // bandit. Only the bandit is covered, not the fighter.
        GameEntity l_oRock = Object.Instantiate(m_oScene.m_oEnemyPrefab, m_oScene.m_oSubScene.m_oPropsTransform);
        l_oRock.m_eEntityType = eEntityType.OBJECT;
        l_oRock.transform.position = m_oBandit.transform.position + Vector3.forward;
        l_oRock.initializeEntity();
        m_oScene.m_oCombat.addProp(l_oRock);
        m_oScene.m_oCombat.reCalculateCovers();
        Assert.True(m_oBandit.m_oModifiers.hasStatus(eStatus.Covered));
        Assert.False(m_oFighter.m_oModifiers.hasStatus(eStatus.Covered));
        // Cleared so the next preview works the hit out again with the cover counted.
        m_oBandit.m_oCombat.resetTargetsAndTentatives();
        // 1 − 0.3 = 0.7: the cover dodge counted once.
        Assert.Equal(0.7f, previewHitChance(l_oAction, m_oFighter, m_oBandit), 3);

        // Moved 5 units further away, the rock no longer covers the bandit.
        l_oRock.transform.position += Vector3.forward * 5f;
        m_oScene.m_oCombat.reCalculateCovers();
        Assert.False(m_oBandit.m_oModifiers.hasStatus(eStatus.Covered));
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// A 1 × 1 square centred one unit up from the bandit becomes the rock's shape. The rock placed
    /// there must cover the bandit.
    /// </summary>
    [Fact]
    public void aPolygonRockWithNoRangedColliderWakesWholeAndCoversTheBandit()
    {
        SceneSingleton<CommonStats>.Instance.m_oStatusCoveredFromObstacles = new ImpassStatus(eStatus.Covered);
        ShapePolygon l_oSquare = new ShapePolygon();
        Vector2 l_vAt = m_oBandit.getPosition() + Vector2.up;
        l_oSquare.setPoints(new[] { l_vAt + new Vector2(-0.5f, -0.5f), l_vAt + new Vector2(-0.5f, 0.5f), l_vAt + new Vector2(0.5f, 0.5f), l_vAt + new Vector2(0.5f, -0.5f) });
        // This changes the prefab itself, not a copy. The scene is rebuilt for every test, so
        // other tests do not see the change.
        m_oScene.m_oEnemyPrefab.m_oShapeC.m_oShape = l_oSquare;
        GameEntity l_oRock = Object.Instantiate(m_oScene.m_oEnemyPrefab, m_oScene.m_oSubScene.m_oPropsTransform);
        l_oRock.m_eEntityType = eEntityType.OBJECT;
        l_oRock.transform.position = l_vAt.toVector3xz();
        Assert.Empty(EngineLoop.exceptions);
        l_oRock.initializeEntity();
        m_oScene.m_oCombat.addProp(l_oRock);
        m_oScene.m_oCombat.reCalculateCovers();
        Assert.True(m_oBandit.m_oModifiers.hasStatus(eStatus.Covered));
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// The condition is initialized before the second bandit exists. It must still see entities
    /// added later: with only the first bandit it is not met, but it is met once a second bandit
    /// stands one unit to the fighter's right, with m_fMinDistance 2.
    /// </summary>
    [Fact]
    public void aDistanceFromAnyEntityConditionHoldsWhenALaterOneOfThemIsNear()
    {
        ThisEntityDistanceFromAnyEntity l_oNearABandit = new ThisEntityDistanceFromAnyEntity { m_fMinDistance = 2f, m_oEntityPrefab = m_oScene.m_oEnemyPrefab };
        l_oNearABandit.initialize(m_oFighter.gameObject);
        Assert.False(l_oNearABandit.isMet(null));

        GameEntity l_oSecond = Object.Instantiate(m_oScene.m_oEnemyPrefab, m_oScene.m_oSubScene.m_oEnemiesTransform);
        l_oSecond.transform.position = m_oFighter.transform.position + Vector3.right;
        m_oScene.m_oCombat.addOther(l_oSecond);
        Assert.True(l_oNearABandit.isMet(null));
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// Poison of 2 turns at 1 damage each. Each pass holds UIRandom and runs 420 frames until the
    /// human team is current again, taking the bandit from 10 to 9 and then to 8. After the second
    /// turn the status is gone.
    /// </summary>
    [Fact]
    public void poisonHurtsAtEachEnemyTurnAndRunsOut()
    {
        SceneSingleton<CommonStats>.Instance.m_fDamagePoison = 1f;
        ImpassStatus l_oPoison = new ImpassStatus(eStatus.Poisoned, 2);
        l_oPoison.m_eDurationType = eDurationType.Turns;
        m_oBandit.m_oModifiers.addStatus(l_oPoison);
        for (int i = 0; i < 2; i++)
        {
            Assert.True(m_oBandit.m_oModifiers.hasStatus(eStatus.Poisoned));
            EngineLoop.hold("UIRandom");
            EngineLoop.runFrames(420);
            Assert.True(m_oScene.m_oCombat.getCurrentTeam().m_bHumanTeam);
            Assert.Equal(9f - i, m_oBandit.m_oCombat.m_fCurrentLife);
        }
        Assert.False(m_oBandit.m_oModifiers.hasStatus(eStatus.Poisoned));
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// Adding Burning to a Wet bandit must leave it with neither status.
    /// </summary>
    [Fact]
    public void fireOnAWetBanditDriesItInsteadOfSettingItAlight()
    {
        m_oBandit.m_oModifiers.addStatus(new ImpassStatus(eStatus.Wet, 2));
        Assert.True(m_oBandit.m_oModifiers.hasStatus(eStatus.Wet));
        m_oBandit.m_oModifiers.addStatus(new ImpassStatus(eStatus.Burning, 2));
        Assert.False(m_oBandit.m_oModifiers.hasStatus(eStatus.Burning));
        Assert.False(m_oBandit.m_oModifiers.hasStatus(eStatus.Wet));
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// 99 damage to the crystal, then 180 frames for the combat to close as a defeat. The dialogue
    /// shown must be the Defeat one set on m_oDefeatCrystalDialogue.
    /// </summary>
    [Fact]
    public void theCrystalFallingIsADefeatThatTheNodeAnswersWithItsDefeatDialogue()
    {
        Dialogue l_oDefeat = CombatScene.add<Dialogue>(m_oScene.m_oDialogueCombat.transform.parent, "Defeat");
        m_oScene.m_oDialogueCombat.m_oDefeatCrystalDialogue = l_oDefeat;
        m_oScene.m_oCombat.getCrystal().m_oCombat.receiveHit(99f, Vector2.zero);
        EngineLoop.runFrames(180);
        Assert.False(m_oScene.m_oCombat.isInCombat());
        Assert.True(m_oScene.m_oCombat.isCombatEndDefeat());
        Assert.True(m_oScene.m_oCombat.isCrystalOrAdventurersDead());
        Assert.Same(l_oDefeat, DialogueManager.Instance.Dialogue);
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// With a party death ward left, the crystal at 0 life does not end the combat. Without wards
    /// it is a defeat that counts as crystal or adventurers dead.
    /// </summary>
    [Fact]
    public void aFallenCrystalOrFallenHeroesAreADefeatUnlessADeathWardIsLeft()
    {
        CombatManager l_oCombat = m_oScene.m_oCombat;
        GameEntity l_oCrystal = l_oCombat.getCrystal();
        Assert.False(l_oCombat.checkCombatEnd());
        DataManager.SaveDataRun.m_aoDeathWardsLeft.Add(new DeathWardsUses { m_eDeathWardType = DeathWardsUses.eDeathWardType.Party });
        l_oCrystal.m_oCombat.setLife(0);
        Assert.False(l_oCombat.checkCombatEnd());
        DataManager.SaveDataRun.m_aoDeathWardsLeft.Clear();
        Assert.True(l_oCombat.checkCombatEnd());
        Assert.True(l_oCombat.isCombatEndDefeat());
        Assert.True(l_oCombat.isCrystalOrAdventurersDead());

        // Reset by prepareCombat, with the crystal back at 30: the fighter alone at 0 is not the
        // end. Both allies at indexes 1 and 2 at 0 is a defeat, yet isCrystalOrAdventurersDead
        // stays false.
        l_oCombat.m_oCombatData.prepareCombat();
        l_oCrystal.m_oCombat.setLife(30);
        m_oFighter.m_oCombat.setLife(0);
        Assert.False(l_oCombat.checkCombatEnd());
        l_oCombat.getAllAllies()[2].m_oCombat.setLife(0);
        Assert.True(l_oCombat.checkCombatEnd());
        Assert.True(l_oCombat.isCombatEndDefeat());
        Assert.False(l_oCombat.isCrystalOrAdventurersDead());
        Assert.Empty(EngineLoop.exceptions);
    }

    /// <summary>
    /// A hit of 99 with a party ward left does not end the fighter. After 60 frames it is back at
    /// 10 life, the half of the test name, and the ward is spent while combat goes on.
    /// </summary>
    [Fact]
    public void aHeroKilledWithADeathWardLeftComesBackWithHalfItsLife()
    {
        DataManager.SaveDataRun.m_aoDeathWardsLeft.Add(new DeathWardsUses { m_eDeathWardType = DeathWardsUses.eDeathWardType.Party });
        m_oFighter.m_oCombat.receiveHit(99f, Vector2.zero);
        EngineLoop.runFrames(60);
        Assert.Equal(10f, m_oFighter.m_oCombat.m_fCurrentLife);
        Assert.False(DataManager.SaveDataRun.hasDeathWardUsesLeft(m_oFighter.m_oCharacter));
        Assert.True(m_oScene.m_oCombat.isInCombat());
        Assert.Empty(EngineLoop.exceptions);
    }
}
