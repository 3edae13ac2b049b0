/*
 * Spawns an entity picked from a weighted list as part of a skill. preSetup creates it early from
 * a pool, hidden, disabled and without collisions, so calculateStep and preview can place it and
 * show its shape and, optionally, the steps of one of its own skills. doStep then reveals it at
 * its final position and registers it with combat or, for zones, with the zone manager. The chosen
 * entity and the spawned instance are kept in fields across these calls, and m_oEntityToSpawn is
 * cleared at the end of doStep so the next creation picks again. The target named by m_sTarget
 * must be resolved in checkStrings and be non-empty for any phase to run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class StepSpawn : Step
{
    /// <summary>
    /// Weighted candidates. A single entry is taken directly without a random roll, and the editor
    /// path of getSpawnSkill reads its skills from the first entry.
    /// </summary>
    public List<ProbabilityPair<GameEntity>> m_aoEntities = new List<ProbabilityPair<GameEntity>>();

    /// <summary>
    /// Resolved to m_oTarget in checkStrings; its position also gives the direction used when
    /// spawning in weapon.
    /// </summary>
    [Header("Spawn Parameters")]
    public string m_sTarget = "t1";
    public bool m_bDontRepeatInScene;

    /// <summary>
    /// Read only when m_bSpawnAtTargetPosition is set. A value starting with 't' names a skill
    /// target; any other value is parsed as an entity reference.
    /// </summary>
    public string m_sSpawnPositionTarget = "t1";
    public bool m_bKeepEntityXP;
    public bool m_bSpawnAtTargetPosition;
    /// <summary>
    /// Places the spawned entity inside the reference entity's circle, pushed toward m_oTarget; see
    /// getSpawnPosition.
    /// </summary>
    public bool m_bSpawnInWeapon;
    /// <summary>
    /// Local Y applied to the spawned entity's visual in doStep.
    /// </summary>
    public float m_fVisualHeight;

    /// <summary>
    /// Pairs an entity with a sound that doStep plays when the spawned instance has the same ID as
    /// that entity.
    /// </summary>
    [System.Serializable]
    public struct SpawnAudio
    {
        public GameEntity m_oEntity;
        public SoundUnit m_oSound;
    }

    /// <summary>
    /// Passed to m_oSkill.createSpawn together with the new entity during preSetup.
    /// </summary>
    [Header("")]
    [FormerlySerializedAs("m_bDestroyOnEnd")]
    public bool m_bDestroyWhenMoved;

    public bool m_bExecuteSkillDirectly;
    /// <summary>
    /// Chooses which of the spawned entity's skills runs, matched by ID; when it is null or has no
    /// match, the first skill is used.
    /// </summary>
    [SerializeField] Skill m_oExecuteSkill;
    public bool m_bDontShowPreview;
    public bool m_bForceExecutingSkill;
    public SpawnAudio[] m_aoSpawnSounds;

    /// <summary>
    /// Set when a target step created the entity first, so the next createGameEntity(false) reuses
    /// that instance instead of creating a second one.
    /// </summary>
    bool m_bStepTargetAlreadySpawned;
    /// <summary>
    /// Result of the check in setup; gates setting, calculating and previewing the spawned entity's
    /// active skill.
    /// </summary>
    bool m_bExecuteSkill;
    [SerializeField] bool m_bForceActivateNavmeshCollider;
    /// <summary>
    /// Out value from the pool call, forwarded to each addActorFromStepSpawn made for this
    /// instance.
    /// </summary>
    bool m_bFromPool = true;
    GameEntity m_oSpawnedEntity;

    Target m_oTarget;
    GameEntity m_oEntityToSpawn;

    /// <summary>
    /// Every phase and update returns early when this is false, so a missing or empty target turns
    /// the whole step into a no-op that finishes at once.
    /// </summary>
    public override bool checkIfStepValid()
    {
        return m_oTarget != null && !m_oTarget.isEmpty();
    }

    public override void activate()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.activate();
    }

    /// <summary>
    /// setup reads m_oSpawnedEntity's skills, so the entity has to exist before it runs. Passing
    /// false lets an instance already created by a target step be reused.
    /// </summary>
    public override void preSetup()
    {
        base.preSetup();

        createGameEntity(false);
        m_oSkill.createSpawn(m_oSpawnedEntity, m_bDestroyWhenMoved);
    }

    public override void setup()
    {
        if (m_bSetupDone)
        {
            return;
        }

        base.setup();

        // Requires at least one skill on the spawned entity. It also skips execution when that
        // entity's first skill already contains this very step, unless m_bForceExecutingSkill is
        // set.
        m_bExecuteSkill = m_bExecuteSkillDirectly && m_oSpawnedEntity.m_oSkills.m_aoAllSkills.Count > 0 && (!m_oSpawnedEntity.m_oSkills.m_aoAllSkills[0].containsStep(this) || m_bForceExecutingSkill);

        if (m_bExecuteSkill)
        {
            m_oSpawnedEntity.m_oSkills.m_oActiveSkill = getSpawnSkill();
            m_oSpawnedEntity.m_oSkills.m_oActiveSkill.setupAllSteps();
            CombatManager.Instance.m_aoToCancelSkill.Add(m_oSpawnedEntity.m_oSkills.m_oActiveSkill);
        }
    }

    public override void trace()
    {
        base.trace();

        // Radius shapes get no traced outline here. Polygon shapes draw a pooled line placed at
        // the spawn position, and the shape is recalculated before its points are read.
        if (!(m_oSpawnedEntity.m_oShapeC.m_oShape is ShapeRadius))
        {
            ShapePolygon sp = m_oSpawnedEntity.m_oShapeC.m_oShape as ShapePolygon;
            if (sp != null)
            {
                UIPolygon uip = CombatUI.Instance.getPolygonLineFromPool(true).GetComponent<UIPolygon>();
                uip.transform.position = getSpawnPosition().toVector3xz();
                sp.calculateShape();
                uip.setLine(sp.getPolygonPoints().toList(), m_oSpawnedEntity.getPosition());

                m_oSkill.m_aoUIInstancesTrace.Add(uip.gameObject);
            }
        }
    }

    public override void checkStrings()
    {
        base.checkStrings();
        if (!Utils.isNullOrEmpty(m_sTarget))
        {
            m_oTarget = m_oSkill.getTarget(m_sTarget);
        }
        else
        {
            // Without a target, m_oTarget stays null, so checkIfStepValid fails and the step does
            // nothing.
            Deb.logError("Skill " + m_oSkill + " needs a target on STEPSPAWN");
        }
    }

    public override void update()
    {
        if (!checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }

        base.update();

        if (m_oTimeline != null)
        {
            m_oTimeline.update();
            // Once the timeline has no timed events left, the step finishes. It spawns here only
            // when the timeline has no PlayStep component.
            if (m_oTimeline.m_iTimedEventsLeft <= 0)
            {
                if (m_oTimeline.GetComponent<PlayStep>() == null)
                {
                    doStep();
                }
                m_bFinished = true; 
                return;
            }
        }
        else
        {
            doStep();
            m_bFinished = true;
        }

    }

    /// <summary>
    /// Moves the hidden instance to where it would appear, then lets its own skill and zone
    /// contents compute against that position.
    /// </summary>
    public override void calculateStep()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.calculateStep();

        updateSpawnPosition();

        if (m_bExecuteSkill)
        {
            // Records the spawned entity's skill with a flag that is true while
            // ImpassOnEventSkill.m_bCalculatingEventOnskill is set or execution is forced.
            StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnSpawnedEntities.Add((m_oSpawnedEntity.m_oSkills.m_oActiveSkill, ImpassOnEventSkill.m_bCalculatingEventOnskill || m_bForceExecutingSkill));
            m_oSpawnedEntity.m_oSkills.m_oActiveSkill.calculateAllSteps();
        }

        // A zone recomputes its polygon before collecting entities, so its contents match the new
        // position.
        if (m_oSpawnedEntity.isZone())
        {
            ShapePolygon sp = m_oSpawnedEntity.m_oShapeC.m_oShape as ShapePolygon;
            if (sp != null)
            {
                sp.calculateShape();
            }
            m_oSpawnedEntity.m_oZone.calculateZoneEntities();
        }
    }

    public override void doStep()
    {
        base.doStep();

        // Undoes the hiding done in createGameEntity: the entity becomes enabled, targetable,
        // visible, collidable and, for non-projectiles, raycastable.
        m_oSpawnedEntity.enabled = true;
        m_oSpawnedEntity.m_oSelectable?.enableCursorTarget(true);

        m_oSpawnedEntity.m_oCharacterVisual.transform.setLocalPositionY(m_fVisualHeight);

        // Projectiles and placeholders are shown without a life bar or markers.
        if (m_oSpawnedEntity.isProjectile() || m_oSpawnedEntity.isPlaceHolder())
        {
            m_oSpawnedEntity.showCharacter(true);
        }
        else
        {
            m_oSpawnedEntity.showCharacterAndLifeAndMarkers(true);
        }

        if(m_oSpawnedEntity.isZone())
        {
            m_oSpawnedEntity.m_oZone.m_oVisualsContainer.gameObject.SetActive(true);
        }

        Vector2 v2Position = getSpawnPosition();
        m_oSpawnedEntity.enableCollisions(true);
        // updateSpawnPosition passes false during calculation; the final placement here passes
        // true.
        m_oSpawnedEntity.setPosition(v2Position, true);

        if (m_bForceActivateNavmeshCollider && m_oSpawnedEntity.m_oNavMeshColliderParent2)
            m_oSpawnedEntity.m_oNavMeshColliderParent2.SetActive(true);

        m_oSpawnedEntity.m_oCombat?.setNavmeshPosition(v2Position, false, true);

        // Zones go through createZone and spawnedZone. Other entities are added to combat again,
        // now with the holder's team and false where creation passed true.
        if (m_oSpawnedEntity.isZone())
        {
            m_oSpawnedEntity.m_oZone.createZone(m_oSpawnedEntity);
            spawnedZone(m_oSpawnedEntity);
        }
        else
        {
            CombatManager.Instance.addActorFromStepSpawn(m_oSpawnedEntity, m_oHolder.m_oCombat.m_oTeam, false, m_bFromPool);
        }

        // Reads m_bExecuteSkillDirectly rather than m_bExecuteSkill, so the containsStep condition
        // from setup does not apply to this activation.
        if (m_bExecuteSkillDirectly)
        {
            m_oSpawnedEntity.m_oSkills.activateSkill(getSpawnSkill());
        }

        if (!m_oSpawnedEntity.isProjectile() && !m_oSpawnedEntity.isPlaceHolder())
        {
            // Entities that are neither projectiles nor placeholders turn to face the holder.
            m_oSpawnedEntity.m_vFacingTo = m_oHolder.posXZ();
            GameUtils.setCalculatedFacing(m_oSpawnedEntity);
            m_oSpawnedEntity.m_oVisual?.enableRaycast(true);
        }

        // Clearing the cached choice makes the next getEntityFromSpawner roll again.
        m_oEntityToSpawn = null;

        // Every entry whose entity ID matches plays, so duplicate entries play more than once.
        for (int i = 0; i < m_aoSpawnSounds.Length; i++)
        {
            if (m_aoSpawnSounds[i].m_oEntity.ID == m_oSpawnedEntity.ID)
            {
                m_aoSpawnSounds[i].m_oSound.play();
            }
        }

    }

    public override void preview()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.preview();

        // Radius shapes reuse the target's circle. Polygons get a pooled line stored in the
        // skill's temporary preview list.
        if (!m_bDontShowPreview && !m_oSpawnedEntity.isProjectile())
        {
            if (m_oSpawnedEntity.m_oShapeC.m_oShape is ShapeRadius)
            {
                m_oTarget.setCircle(m_oSpawnedEntity.getPosition(), m_oSpawnedEntity.getRadius());
            }
            else
            {
                ShapePolygon sp = m_oSpawnedEntity.m_oShapeC.m_oShape as ShapePolygon;
                if (sp != null)
                {
                    UIPolygon uip = CombatUI.Instance.getPolygonLineFromPool().GetComponent<UIPolygon>();
                    uip.transform.position = m_oSpawnedEntity.getPosition().toVector3xz();
                    uip.setLine(sp.getPolygonPoints().toList(), m_oSpawnedEntity.getPosition());

                    m_oSkill.m_aoUITempInstancesPreviews.Add(uip.gameObject);
                }
            }
        }

        if (m_bExecuteSkill)
        {
            m_oSpawnedEntity.m_oSkills.m_oActiveSkill.previewAllSteps();
        }
    }

    public override void cleanStep()
    {
        base.cleanStep();

        m_oTarget?.cleanTarget();
    }

    /// <summary>
    /// In editor mode there is no spawned instance, so skills come from the first candidate's
    /// initial skill rewards. Both paths fall back to index 0 when m_oExecuteSkill is null or not
    /// found.
    /// </summary>
    public Skill getSpawnSkill(bool _bEditor = false)
    {
        if (_bEditor)
        {
            if (m_oExecuteSkill != null)
            {
                for (int i = 0; i < m_aoEntities[0].value.m_oSkills.m_aoInitialSkills.getRewards().Count; i++)
                {
                    if (m_oExecuteSkill.ID == m_aoEntities[0].value.m_oSkills.m_aoInitialSkills.getRewards()[i].getID())
                    {
                        return m_aoEntities[0].value.m_oSkills.m_aoInitialSkills.getRewards()[i] as Skill;
                    }
                }
            }
            return m_aoEntities[0].value.m_oSkills.m_aoInitialSkills.getRewards()[0] as Skill;
        }

        if (m_oExecuteSkill != null)
        {
            for (int i = 0; i < m_oSpawnedEntity.m_oSkills.m_aoAllSkills.Count; i++)
            {
                if (m_oExecuteSkill.ID == m_oSpawnedEntity.m_oSkills.m_aoAllSkills[i].ID)
                {
                    return m_oSpawnedEntity.m_oSkills.m_aoAllSkills[i];
                }
            }
        }
        return m_oSpawnedEntity.m_oSkills.m_aoAllSkills[0];
    }

    /// <summary>
    /// Without either placement flag the entity sits on the holder. The false argument marks the
    /// move as not final, unlike the true passed in doStep.
    /// </summary>
    void updateSpawnPosition()
    {
        if (m_bSpawnAtTargetPosition || m_bSpawnInWeapon)
        {
            m_oSpawnedEntity.setPosition(getSpawnPosition(), false);
        }
        else
        {
            m_oSpawnedEntity.setPosition(m_oHolder.getPosition(), false);
        }
    }

    /// <summary>
    /// The choice is cached until doStep clears it, so preview, calculation and the real spawn all
    /// use the same entity.
    /// </summary>
    public GameEntity getEntityFromSpawner()
    {
        if (m_oEntityToSpawn == null)
        {
            if (m_aoEntities.Count == 1)
            {
                m_oEntityToSpawn = m_aoEntities[0].value;
            }
            else
            {
                m_oEntityToSpawn = ProbabilityUtils.getRandom(m_aoEntities, "NODE", "[StepSpawn] Select entity to spawn", 0f);

                if (m_bDontRepeatInScene)
                {
                    // Rerolls at most 50 times while the pick is already in the scene. If every
                    // roll hits one, the last pick is kept.
                    for (int i = 50; i != 0; i--)
                    {
                        if (!CombatManager.Instance.isEntityInScene(m_oEntityToSpawn, true)) break;

                        m_oEntityToSpawn = ProbabilityUtils.getRandom(m_aoEntities, "NODE", "[StepSpawn] Select entity to spawn not repeated in scene", 0f);
                    }
                }
            }
        }

        return m_oEntityToSpawn;
    }

    /// <summary>
    /// A call with true marks the instance as created by a target step. The next call with false
    /// clears that mark and returns the same instance instead of instantiating again.
    /// </summary>
    public GameEntity createGameEntity(bool _bFromStepTarget)
    {
        if (_bFromStepTarget)
        {
            m_bStepTargetAlreadySpawned = true;
        }
        else
        {
            if (m_bStepTargetAlreadySpawned)
            {
                m_bStepTargetAlreadySpawned = false;
                return m_oSpawnedEntity;
            }
        }

        GameEntity oEntity = getEntityFromSpawner();
        m_oSpawnedEntity = CommonStats.Instance.instiantiateEntityFromPool(oEntity,out m_bFromPool);
        m_oSpawnedEntity.name = oEntity.name;

        if (m_oSpawnedEntity.isZone())
        {
            // Zones are registered without a team and stay invisible. Every Collider2D on this
            // instance's perks transform is destroyed.
            m_oSpawnedEntity.m_oZone.m_oVisualsContainer.gameObject.SetActive(false);
            CombatManager.Instance.addActorFromStepSpawn(m_oSpawnedEntity, null, true, m_bFromPool);
            foreach (Collider2D c in m_oSpawnedEntity.m_oZone.m_oPerksTransform.gameObject.GetComponents<Collider2D>())
            {
                Destroy(c);
            }
        }
        else
        {
            CombatManager.Instance.addActorFromStepSpawn(m_oSpawnedEntity, m_oHolder.m_oCombat.m_oTeam, true, m_bFromPool);
        }

        m_oSpawnedEntity.showCharacterAndLifeAndMarkers(false);
        m_oSpawnedEntity.enabled = false;

        // XP given is zeroed unless m_bKeepEntityXP is set; entities without a combat component
        // are left unchanged.
        if (!m_bKeepEntityXP && m_oSpawnedEntity.m_oCombat != null)
        {
            m_oSpawnedEntity.m_oCombat.m_iXPGiven = 0;
        }

        m_oSpawnedEntity.enableCollisions(false);
        m_oSpawnedEntity.m_oSelectable?.enableCursorTarget(false);
        m_oSpawnedEntity.m_oVisual?.enableRaycast(false);

        m_oSpawnedEntity.m_oOwnerSpawner = m_oHolder;

        return m_oSpawnedEntity;
    }

    /// <summary>
    /// Starts from the holder and m_oTarget. With m_bSpawnAtTargetPosition set, the reference
    /// becomes the named target's position or first entity, or a parsed entity.
    /// </summary>
    private Vector2 getSpawnPosition()
    {
        Target t = m_oTarget;
        GameEntity pos = m_oHolder;
        if (m_bSpawnAtTargetPosition)
        {
            // For a 't' target without the weapon flag, the target's own position is returned
            // directly.
            if (m_sSpawnPositionTarget[0] == 't')
            {
                if (!m_bSpawnInWeapon)
                {
                    return m_oSkill.getTarget(m_sSpawnPositionTarget).getPosition();
                }

                pos = m_oSkill.getTarget(m_sSpawnPositionTarget).getFirstTargetFromList();
            }
            else
            {
                pos = GameUtils.parseEntity(m_sSpawnPositionTarget, m_oSkill, m_oPerformer, m_oOwner);
            }
        }

        if (m_bSpawnInWeapon)
        {
            // Puts the entity inside the reference circle, touching its rim on the side facing
            // m_oTarget. For example, a reference at (0,0) with radius 2, a target at (10,0) and a
            // spawned radius of 0.5 give (1.5,0).
            return pos.getPosition() + (t.getPosition() - pos.getPosition()).normalized * (pos.getRadius() - m_oSpawnedEntity.getRadius());
        }

        return pos.getPosition();
    }

    /// <summary>
    /// Reparents the entity under the current sub-scene's zone transform, lists its zone in
    /// ZoneManager, registers it with no team and loads materials for its visuals.
    /// </summary>
    public static void spawnedZone(GameEntity _oSpawnedEntity)
    {
        _oSpawnedEntity.transform.SetParent(SubScene.m_oCurrent.m_oSceneZonesTransform);
        ZoneManager.Instance.m_aoZones.Add(_oSpawnedEntity.m_oZone);
        CombatManager.Instance.addActorFromStepSpawn(_oSpawnedEntity, null, false, false);
        GameUtils.loadMaterialsInChildren(_oSpawnedEntity.m_oZone.m_oVisualsContainer);
    }
}
