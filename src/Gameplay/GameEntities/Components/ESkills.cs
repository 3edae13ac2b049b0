/*
 * Keeps an entity's active skills, passive skills and event-triggered skills, and connects them to
 * the combat manager, the modifiers component and the combat UI. Setup clones skill prefabs under
 * the entity's skill transforms and records the clones in the skill lists. Each passive's effects,
 * statuses and on-event skills are then registered, and skill variants are applied last. During
 * combat, activation hands a skill to the combat manager and switches the entity's state machine
 * to "skill". The multiturn fields and the active-skill field track what is running, and removal
 * or on-event use counts tear clones down again. Two tuple lists keep event skills from
 * re-entering the same event for the same skill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Works through the GameEntity it belongs to, reaching its combat, modifiers, visual, character
/// and state-machine components.
/// </summary>
public class ESkills : EComponent 
{
    public LevelUpManager.LevelUpRewardList               m_aoLevelUpRewards = new LevelUpManager.LevelUpRewardList();
    /// <summary>
    /// Set and cleared only through setMultiturn; inMultiturn and resetActiveSkill read it.
    /// </summary>
    [NonSerialized] 
    public Skill                                          m_oMultiturnSkill;
    /// <summary>
    /// Keeps the last non-null multiturn skill; setMultiturn(null) leaves it unchanged.
    /// </summary>
    [NonSerialized] 
    public Skill                                          m_oLastMultiturnSkill;
    public LevelUpManager.LevelUpRewardList               m_aoInitialSkills;
    public LevelUpManager.LevelUpRewardList               m_aoInitialPassiveSkills;
    /// <summary>
    /// Every on-event skill created from a passive's modifiers; its pooled skill is also added to
    /// m_aoAllSkills.
    /// </summary>
    public List<ImpassOnEventSkill>                       m_aoOnEventSkillList = new List<ImpassOnEventSkill>();
    /// <summary>
    /// Live clones, not prefabs; the escape-grab and unsink clones are held in their own fields and
    /// are kept out of this list.
    /// </summary>
    public List<Skill>                                    m_aoAllSkills = new List<Skill>();
    public List<PassiveSkill>                             m_aoAllPassiveSkills = new List<PassiveSkill>();
    [NonSerialized] 
    private List<(eOnEventSkillType, Skill)>              m_aeEventSkillTriggeredPreview = new List<(eOnEventSkillType, Skill)>();
    [NonSerialized]
    private List<(eOnEventSkillType, Skill)>              m_aeEventSkillTriggeredExecuted = new List<(eOnEventSkillType, Skill)>();
    public Skill                                          m_oActiveSkill;
    [NonSerialized] 
    public Skill                                          m_oEscapeGrabSkill;
    [NonSerialized] 
    public Skill                                          m_oUnsinkSkill;
    /// <summary>
    /// Variant effects waiting to be matched to skills; setVariants empties this list every time it
    /// runs.
    /// </summary>
    public List<ImpassEffect>                             m_aoSkillVariants  = new List<ImpassEffect>();
    public LevelUpManager.LevelUpRewardList               m_aoInitialCampfireSkills;
    public Transform                                      m_oSkillsTransform;
    public Transform                                      m_oPassiveSkillsTransform;
    public Transform                                      m_oOnEventSkillsTransform;
    public Transform                                      m_oTriggerSkillsTransform;
    #region MultiTurn
    /// <summary>
    /// Stores the new multiturn skill before telling the combat manager, so checkMultiturnFrom sees
    /// the updated value. A null argument clears the multiturn animation to "-1".
    /// </summary>
    public void setMultiturn(Skill _oMultiturn = null, bool _bPlayIdleAnim = true)
    {
        m_oMultiturnSkill = _oMultiturn;
        StateMachineSingleton<CombatManager>.Instance.checkMultiturnFrom(GameEntity);
        if (m_oMultiturnSkill == null)
        {
            GameEntity.m_oVisual.m_sAnimationMultiturn = "-1";
        }
        else
        {
            m_oLastMultiturnSkill = _oMultiturn;
        }
        if (_bPlayIdleAnim)
        {
            GameEntity.m_oVisual?.playAnimationIdle(0, false);
        }
    }

    public bool inMultiturn()
    {
        return m_oMultiturnSkill != null;
    }
    #endregion
    #region InitializeSkills

    /// <summary>
    /// Rebuilds the crystal-rune passives from the equipped runes. Nothing happens when no runes
    /// are equipped, so existing rune passives stay. When a character has just died, its life is
    /// held at 1 during clearPassives and reset to 0 afterwards.
    /// </summary>
    public void initializeCrystalRunes(GameEntity _oCharacterJustDied = null)
    {
        List<CrystalRune> aoRunes = SceneSingleton<GameCommon>.Instance.getAllEquippedRunes();
        if (aoRunes.Count > 0)
        {
            if (_oCharacterJustDied != null)
            {
                _oCharacterJustDied.m_oCombat.m_fCurrentLife = 1;
            }
            clearPassives(true);
            if (_oCharacterJustDied != null)
            {
                _oCharacterJustDied.m_oCombat.m_fCurrentLife = 0;
            }
            for (int i = 0; i < aoRunes.Count; i++)
            {
                // Each rune's applicability check runs with this component enabled. The previous
                // enabled flag is put back only when the rune applies, just before its passive is
                // created.
                bool bEnabled = this.enabled;
                this.enabled = true;   //En este punto estamos en un estado que desactiva los componentes que no están en la lista EntityComponentsEnabled y eso puede causar problemas en el señalamiento. Activamos todos lo comps para inicializar.
                if (aoRunes[i].canBeAppliedToEntity(GameEntity))
                {
                    this.enabled = bEnabled;
                    var aoInitializedRunesModifiers = initializePassiveSkill(aoRunes[i], GameEntity, false, true);
                    for (int j = 0; j < aoInitializedRunesModifiers.Count; j++)
                    {
                        // Hides rune modifiers from the UI; initializePassiveSkill already sets
                        // this same flag on everything it returns.
                        aoInitializedRunesModifiers[j].m_bDontShowInUI = true;
                    };
                }
            }
        }
    }

    public void checkRecoverableResourcesOnEndCombat()
    {
        // Asks for active skills of every kind: events, triggers, multiturn, normal and stumbles.
        var aoActiveSkills = StateMachineSingleton<CombatManager>.Instance.getActiveSkills(GameEntity, true, true, true, true, true);
        for (int i = 0; i < aoActiveSkills.Count; i++)
        {
            aoActiveSkills[i].checkRecoverable();
        }
    }

    /// <summary>
    /// True as soon as any action of any active skill is a DESTROY combat action.
    /// </summary>
    public bool isDestroyedOnEndSkill()
    {
        var aoActiveSkills = StateMachineSingleton<CombatManager>.Instance.getActiveSkills(GameEntity, true, true, true, true, true);
        for (int i = 0; i < aoActiveSkills.Count; i++)
        {
            var aoActions = aoActiveSkills[i].getActions();
            for (int j = 0; j < aoActions.Count; j++)
            {
                if (aoActions[j].isCombatAction(eActionTypeCombat.DESTROY))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes either only crystal-rune passives (true) or only the other passives (false). Each
    /// removal shrinks m_aoAllPassiveSkills, so the index steps back to check the element that
    /// moved into the slot.
    /// </summary>
    public void clearPassives(bool _bCrystalRunes = false)
    {
        for (int i = 0; i < m_aoAllPassiveSkills.Count; i++)
        {
            // Parsed as (is CrystalRune) == _bCrystalRunes, because the type test binds tighter
            // than equality.
            if (m_aoAllPassiveSkills[i] is CrystalRune == _bCrystalRunes)
            {
                removePassive(m_aoAllPassiveSkills[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Undoes a passive by type: statuses and effects are checked off with false on the modifiers
    /// component, and on-event skills are torn down for real (not preview). The passive's instance
    /// is then dropped from the list and destroyed.
    /// </summary>
    public void removePassive(PassiveSkill _oP)
    {
        var aoModifiers = _oP.m_aoModifiers;
        for (int j = 0; j < aoModifiers.Count; j++)
        {
            if (aoModifiers[j] is ImpassStatus oStatus)
            {
                GameEntity.m_oModifiers.checkStatus(oStatus, false);
            }
            else if (aoModifiers[j] is ImpassEffect oEffect)
            {
                GameEntity.m_oModifiers.checkEffect(oEffect, false);
            }
            else if(aoModifiers[j] is ImpassOnEventSkill oEventSkill)
            {
                deleteOnEventSkill(oEventSkill, false);
            }
        }
        m_aoAllPassiveSkills.Remove(_oP);
        GameObject.Destroy(_oP.gameObject);
    }
    /// <summary>
    /// Non-rune passives are cleared first, so running this again rebuilds them rather than
    /// stacking them. Campfire passives go in before combat passives, then level-up passives, and
    /// the modifiers UI is refreshed once at the end.
    /// </summary>
    public void initializePassives()
    {
        clearPassives(false);
        if (GameEntity.m_oCharacter != null)
        {
            var aoInitialRewards = GameEntity.m_oCharacter.getInitialRewards();
            initializeSkillList(aoInitialRewards, true, true);
            initializeSkillList(aoInitialRewards, false, true);
        }
        else
        {
            initializeSkillList(m_aoInitialPassiveSkills.getRewards(), true, true);
            initializeSkillList(m_aoInitialPassiveSkills.getRewards(), false, true);
        }
        initializeLevelUpSkills(false, true);
        GameEntity.m_oModifiers.updateModifiersUI();
    }

    /*
     * Inicializa todas las skill contenidas en _aoSkills. Puedes escoger filtrar por solo campfireSkills o las de combate (Si son campfire.
     * */
    private void initializeSkillList(List<ILevelUpReward> _aoSkills, bool _bCampfire, bool _bPassivesOrNormal = false)
    {
        // With _bPassivesOrNormal set, only PassiveSkill entries are used; otherwise only Skill
        // entries are used. In both cases the entry's campfire flag must equal _bCampfire. A
        // PassiveSkill entry in normal mode is skipped unless it is also a Skill.
        for (int i = 0; i < _aoSkills.Count; i++)
        {
            if (_bPassivesOrNormal)
            {
                if (_aoSkills[i] is PassiveSkill oPassiveSkill && oPassiveSkill.m_bCampfireSkill == _bCampfire) 
                {
                    initializePassiveSkill(oPassiveSkill, GameEntity, false, true);
                }
            }
            else
            {
                if (_aoSkills[i] is Skill oSkill && oSkill.m_bCampfireSkill == _bCampfire)
                    initializeSkill(oSkill, GameEntity, true);
            }
        }
    }
    /// <summary>
    /// Preview mode creates nothing persistent: it asks the modifiers component (preview true) and
    /// the on-event skill for preview copies and returns them. Real mode clones the passive under
    /// the passive transform and tags each modifier with the clone's ID. It initializes each
    /// modifier against the entity, registers effects and statuses, wires on-event skills into both
    /// skill lists, and records the passive as seen. Either way the returned modifiers are flagged
    /// to stay out of the UI.
    /// </summary>
    public List<ImpassModifier> initializePassiveSkill(PassiveSkill _oPassiveSkill, GameEntity _oOwner, bool _bPreview, bool _bInitializeUI)
    {
        List<ImpassModifier> aoInitializedModifiers = new List<ImpassModifier>();
        if (_bPreview)
        {
            List<ImpassModifier> aoModifiers = _oPassiveSkill.m_aoModifiers;
            for (int i = 0; i < aoModifiers.Count; i++)
            {
                if (aoModifiers[i] is ImpassEffect oEffect)
                    aoInitializedModifiers.Add(GameEntity.m_oModifiers.addEffect(oEffect, true));
                else if (aoModifiers[i] is ImpassStatus oStatus)
                    aoInitializedModifiers.Add(GameEntity.m_oModifiers.addStatus(oStatus, true));
                else if (aoModifiers[i] is ImpassOnEventSkill oOnEvent)
                    aoInitializedModifiers.Add(oOnEvent.createEventSkill(GameEntity, _oOwner, true));
            }
        }
        else
        {
            GameObject oGo = GameObject.Instantiate(_oPassiveSkill.gameObject);
            PassiveSkill oPassiveSkillInPool = oGo.GetComponent<PassiveSkill>();
            oGo.transform.SetParent(m_oPassiveSkillsTransform);
            // Strips Unity's "(Clone)" suffix from the instance name.
            oGo.name = oGo.name.Replace("(Clone)", ""); //Cambiamos el nombre para que la item pille el original.
            m_aoAllPassiveSkills.Add(oPassiveSkillInPool);
            List<ImpassModifier> aoModifiers = oPassiveSkillInPool.m_aoModifiers;
            for (int i = 0; i < aoModifiers.Count; i++)
            {
                aoModifiers[i].m_sSkillOrPassiveFromID = oPassiveSkillInPool.ID;
                aoModifiers[i].initialize(this.GameEntity.gameObject);
                if (aoModifiers[i] is ImpassEffect oEffect)
                {
                    GameEntity.m_oModifiers.checkEffect(oEffect, false, true);
                    aoInitializedModifiers.Add(aoModifiers[i]);
                }
                else if (aoModifiers[i] is ImpassStatus oStatus)
                {
                    GameEntity.m_oModifiers.checkStatus(oStatus, false, true);
                    aoInitializedModifiers.Add(aoModifiers[i]);
                }
                else if (aoModifiers[i] is ImpassOnEventSkill oOnEvent)
                {
                    // On-event skills built from a passive treat _oOwner as both of the first two
                    // arguments and pool under the passive clone's transform, so destroying the
                    // clone also destroys the pool.
                    oOnEvent.setSkillsAndEffects(_oOwner, _oOwner, true, oGo.transform);
                    m_aoOnEventSkillList.Add(oOnEvent);
                    m_aoAllSkills.Add(oOnEvent.getSkill());
                    aoInitializedModifiers.Add(oOnEvent);
                }
            }
            // Records the clone here, while initializeSkill records the source prefab.
            DataManager.SaveDataRun?.addSkillSeen(oPassiveSkillInPool);
        }
        for (int i = 0; i < aoInitializedModifiers.Count; i++)
        {
            aoInitializedModifiers[i].m_bDontShowInUI = true;
        }
        return aoInitializedModifiers;
    }
    
    /// <summary>
    /// Clones the prefab. Trigger skills are parented under the trigger transform and all others
    /// under the skills transform. The clone's owner is set before the spawn stats check and before
    /// it is activated. Passing false keeps the clone out of m_aoAllSkills, so the caller must hold
    /// the returned reference.
    /// </summary>
    public Skill initializeSkill(Skill _oSkill, GameEntity _oOwner, bool _bAddToSkillsList = true)
    {
        GameObject oGo = GameObject.Instantiate(_oSkill.gameObject);
            
        Skill oSkillInPool = oGo.GetComponent<Skill>();
        oGo.transform.SetParent(oSkillInPool.isTriggerSkill() ? m_oTriggerSkillsTransform : m_oSkillsTransform);
        oGo.name = oGo.name.Replace("(Clone)", ""); //Cambiamos el nombre para que la item pille el original.
        oSkillInPool.setSkillOwner(this.GameEntity, _oOwner, true);
        SceneSingleton<CommonStats>.Instance.checkSpawnEntity(oSkillInPool);
        if (_bAddToSkillsList) m_aoAllSkills.Add(oSkillInPool);
        oGo.gameObject.SetActive(true);
        DataManager.SaveDataRun?.addSkillSeen(_oSkill);
        return oSkillInPool;
    }
    
    public void initializeLevelUpSkills(bool _bCampfire, bool _bPassivesOrNormal)
    {   
        // Tutorial scenes get no level-up skills.
        if(SceneSingleton<TutorialManager>.Instance.isInTutorialScene()) return;
        
        if (GameEntity.m_oCharacter != null)
        {
            // Entities without a character component have no obtained rewards, so only characters
            // receive level-up skills.
            initializeSkillList(GameEntity.m_oCharacter.getObtainedRewards(), _bCampfire, _bPassivesOrNormal);
        }
    }

    #endregion
    #region seachingSkills
    
    /// <summary>
    /// Only skills meant for grabbed entities, filtered by whether this target is available under
    /// the GRABBED filter.
    /// </summary>
    public List<Skill> getAvailableGrabbingSkillsForTarget(GameEntity _oTarget)
    {
        List<Skill> aoGrabbingSkills = new List<Skill>();
        for (int i = 0; i < m_aoAllSkills.Count; i++)
        {
            if (m_aoAllSkills[i].isForGrabbedEntities())
            {
                if(m_aoAllSkills[i].isTargetAvailable(_oTarget, eSkillTargetFilter.GRABBED))
                {
                    aoGrabbingSkills.Add(m_aoAllSkills[i]);
                }
            }
        }
        return aoGrabbingSkills;
    }

    public List<Skill> getSkillsFromTransform()
    {
        // Reads the skills transform's children rather than m_aoAllSkills, so trigger-skill clones
        // under the other transform and any clones kept out of the list are not included.
        return m_oSkillsTransform.GetComponentsInChildren<Skill>().ToList();
    }
    
    /// <summary>
    /// Picks the usable skills by grab state. When grabbed, only the escape-grab skill is returned.
    /// When grabbing, the visible grab skills are returned. Otherwise the visible non-grab skills
    /// that are not event skills are returned, plus the unsink skill when it applies. With _bShowUI
    /// the list is sorted and pushed to the combat UI along with the move action and the remaining
    /// action points.
    /// </summary>
    public List<Skill> getSkills(bool _bShowUI = false)
    {
        List<Skill> aoSkills = new List<Skill>();
        if (GameEntity.m_oCombat?.isGrabbed() == true)
        {
            if (m_oEscapeGrabSkill != null)
            {
                aoSkills.Add(m_oEscapeGrabSkill);
            }
        }
        else if (GameEntity.m_oCombat?.isGrabbing() == true)
        {
            for (int i = 0; i < m_aoAllSkills.Count; i++)
            {
                if (!m_aoAllSkills[i].m_bHideInCombat && m_aoAllSkills[i].isForGrabbedEntities())
                {
                    aoSkills.Add(m_aoAllSkills[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < m_aoAllSkills.Count; i++)
            {
                if (m_aoAllSkills[i].isCommandSkill())
                {
                    // A command skill is listed only while at least one added follower is alive;
                    // with no followers it is always skipped.
                    bool bShouldNotShow = true;
                    for (int j = 0; j < GameEntity.m_aoCurrentFollowersAdded.Count; j++)
                    {
                        if (GameEntity.m_aoCurrentFollowersAdded[j].m_oCombat.isAlive()) 
                            bShouldNotShow = false;
                    }
                    if (bShouldNotShow) continue;
                }
                if (!m_aoAllSkills[i].m_bHideInCombat && !m_aoAllSkills[i].isForGrabbedEntities() && !isSkillFromAnEvent(m_aoAllSkills[i]))
                {
                    aoSkills.Add(m_aoAllSkills[i]);
                }
            }

            // The unsink skill appears only outside camping, only while a teammate is sinking in
            // the zone, and only when the clone exists. It is not created for crystals or at the
            // campfire.
            if (!SceneSingleton<GameplayManager>.Instance.isCamping() && GameUtils.isAnyTeamCharacterSinkingInZone(GameEntity) && m_oUnsinkSkill != null)
            {
                aoSkills.Add(m_oUnsinkSkill);
            }
        }

        if (_bShowUI)
        {
            aoSkills.Sort(sortSkillsShownInInspector);
            SceneSingleton<CombatUI>.Instance.showMoveAction(GameEntity.m_oPathfinding?.m_bCanUsePathfindingWhenPlanning == true);
            SceneSingleton<CombatUI>.Instance.showActions(aoSkills, GameEntity.m_oCombat.getActionPointsLeft(), GameEntity.m_oCombat.getSwiftActionPointsLeft());
            SceneSingleton<CombatUI>.Instance.setEnableMoveAction(GameEntity.canUsePlanPathfinding());
        }

        return aoSkills;
    }

    public List<PassiveSkill> getPassivesSkills(bool _bShowUI)
    {
        List<PassiveSkill> aoPassives = new List<PassiveSkill>();
        for (int i = 0; i < m_aoAllPassiveSkills.Count; i++)
        {
            if (!m_aoAllPassiveSkills[i].m_bHideInCombat)
            {
                aoPassives.Add(m_aoAllPassiveSkills[i]);
            }
        }

        if (_bShowUI)
        {
            // Uses the same order as getSkills: initial rewards first, then active skills before
            // passives.
            aoPassives.Sort(sortSkillsShownInInspector);
            SceneSingleton<CombatUI>.Instance.showPassiveActions(GameEntity, aoPassives);
        }

        return aoPassives;
    }
    
    /// <summary>
    /// Ranks initial rewards ahead of others, then Skill ahead of non-Skill, and treats everything
    /// else as equal. For a character, "initial" means the ID is among the character's initial
    /// rewards. Otherwise it is looked up in the initial skill or passive list that matches the
    /// type. Example: an initial passive against a non-initial skill returns -1, so the passive
    /// comes first.
    /// </summary>
    private int sortSkillsShownInInspector( ILevelUpReward _o1, ILevelUpReward _o2)
    {
        bool bReward1IsInitial = false;
        bool bReward2IsInitial = false;
        if (GameEntity.m_oCharacter != null)
        {
            var aoInitialRewards = GameEntity.m_oCharacter.getInitialRewards();
            for (int i = 0; i < aoInitialRewards.Count; i++)
            {
                if(aoInitialRewards[i].getID() == _o1.getID()) bReward1IsInitial = true;
                if(aoInitialRewards[i].getID() == _o2.getID()) bReward2IsInitial = true;
            }
        }
        else
        {
            // A reward that is both a Skill and a PassiveSkill is only looked up in the initial
            // skills.
            if (_o1 is Skill oReward1)
            {
                bReward1IsInitial = m_aoInitialSkills.hasSkill(oReward1);
            }
            else if (_o1 is PassiveSkill oPassive1)
            {
                bReward1IsInitial = m_aoInitialPassiveSkills.hasSkill(oPassive1);
            }

            if (_o2 is Skill oReward2)
            {
                bReward2IsInitial = m_aoInitialSkills.hasSkill(oReward2);
            }
            else if (_o2 is PassiveSkill oPassive2)
            {
                bReward2IsInitial = m_aoInitialPassiveSkills.hasSkill(oPassive2);
            }
        }
        
        if (bReward1IsInitial && !bReward2IsInitial) return -1;
        if (bReward2IsInitial && !bReward1IsInitial) return 1;
        
        bool bIs1Skill = _o1 is Skill;
        bool bIs2Skill = _o2 is Skill;
        // Reached only when both or neither are initial.
        if (bIs1Skill && !bIs2Skill) return -1;
        if (bIs2Skill && !bIs1Skill) return 1;
        return 0;
    }
    #endregion
    #region checkers

    /// <summary>
    /// Stops the active skill when it is an enabled multiturn skill, and also clears
    /// m_oActiveSkill. Failing that, it stops an enabled stored multiturn skill, whose
    /// m_oActiveSkill stays as it is. The steps are: notify interruption, clean steps, cancel
    /// visuals, clear dictionaries, deactivate and unregister. Multiturn is cleared in every case,
    /// which also plays the idle animation.
    /// </summary>
    public void deactivateMultiturnSkill()
    {
        if (m_oActiveSkill != null && m_oActiveSkill.enabled && m_oActiveSkill.isMultiturnSkill())
        {
            StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().m_oStateInterruption.checkDeactivationOfSkill(m_oActiveSkill);
            m_oActiveSkill.cleanAllSteps();
            m_oActiveSkill.cancelVisuals();
            m_oActiveSkill.clearDictionaries(true);
            m_oActiveSkill.deactivate();
            removeSkillFromCombatManager(m_oActiveSkill);
            m_oActiveSkill = null;
        }
        else if (m_oMultiturnSkill != null && m_oMultiturnSkill.enabled)
        {
            StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().m_oStateInterruption.checkDeactivationOfSkill(m_oMultiturnSkill);
            m_oMultiturnSkill.cleanAllSteps();
            m_oMultiturnSkill.cancelVisuals();
            m_oMultiturnSkill.clearDictionaries(true);
            m_oMultiturnSkill.deactivate();
            removeSkillFromCombatManager(m_oMultiturnSkill);
        }
        setMultiturn(null);
    }

    public void activateSkill(Skill _oSkill, bool _bEndQueue = false)
    {
        // Asks the skill itself whether it stops other skills.
        activateSkill(_oSkill, _oSkill.doesStopOtherSkills(), _bEndQueue);
    }
    
    /// <summary>
    /// Registers the skill with the combat manager before activating its object. If the entity is
    /// in "hit", it is not switched; instead the hit state is told to return to "skill" afterwards.
    /// If it is neither in "hit" nor "skill", it changes to "skill". Action points are updated
    /// before the skill's own activate runs.
    /// </summary>
    public void activateSkill(Skill _oSkill, bool _bStopOtherSkills, bool _bEndQueue = false)
    {
        m_oActiveSkill = _oSkill;
        StateMachineSingleton<CombatManager>.Instance.addEntitiesSkillToUpdate(GameEntity, _oSkill, _bStopOtherSkills, _bEndQueue);
        _oSkill.gameObject.SetActive(true);
        if (GameEntity.m_oMachine.isActive("hit"))
        {
            GameEntity.m_oMachine.getState("hit").GetComponent<EntityStateOnHit>().m_oPreviouState = GameEntity.m_oMachine.getState("skill");
        }
        else if (!GameEntity.m_oMachine.isActive("skill"))
        {
            GameEntity.m_oMachine.getState("skill").changeToMe();
        }
        GameEntity.m_oCombat.updateAPs();
        _oSkill.activate();
    }

    /// <summary>
    /// Falls back to the multiturn skill, so an entity mid-multiturn always keeps an active skill.
    /// </summary>
    public void resetActiveSkill()
    {
        m_oActiveSkill = null;
        if (inMultiturn())
        {
            m_oActiveSkill = m_oMultiturnSkill;
        }
    }

    /// <summary>
    /// True only when the multiturn skill has a StepMultiturn child with its execute-if-grabbing
    /// flag set.
    /// </summary>
    public bool hasMultiturnSkillExecuteInGrab()
    {
        if (m_oMultiturnSkill != null)
        {
            var oStepMultiturn = m_oMultiturnSkill.GetComponentInChildren<StepMultiturn>();
            if (oStepMultiturn != null && oStepMultiturn.m_bExecuteMultiturnIfGrabbing)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// On-event skills also live in m_aoAllSkills, so with _bCheckOnEvents their skills are visited
    /// a second time. Skills not currently in a trigger are left alone.
    /// </summary>
    public void cancelTriggerSkills(bool _bCheckOnEvents)
    {
        for (int i = 0; i < m_aoAllSkills.Count; i++)
        {
            cancelIfTriggerSkill(m_aoAllSkills[i]);
        }

        if (_bCheckOnEvents)
        {
            for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
            {
                var oSkill = m_aoOnEventSkillList[i].getSkill();
                cancelIfTriggerSkill(oSkill);
            }
        }
    }

    /// <summary>
    /// Has effect only while the skill is inside a trigger. It removes entities from the trigger,
    /// cancels steps and events, deactivates every step, then deactivates the skill.
    /// </summary>
    public void cancelIfTriggerSkill(Skill _oSkill)
    {
        if (_oSkill.isInTriggerSkill())
        {
            _oSkill.getStepTrigger().removeEntitiesFromTrigger();
            _oSkill.cancelStepsAndEvents();
            for (int i = 0; i < _oSkill.m_aoAllSteps.Count; i++)
            {
                _oSkill.m_aoAllSteps[i].deactivate();
            }
            _oSkill.deactivate();
        }
    }

    public bool hasTriggerSkill()
    {
        for(int i = 0; i < m_aoAllSkills.Count; i++)
        {
            // Counts only enabled trigger skills; a disabled one is ignored.
            if(m_aoAllSkills[i].isTriggerSkill() && m_aoAllSkills[i].enabled)
                return true;
        }
        return false;
    }
    
    public bool hasTriggerWhenMoving()
    {
        for(int i = 0; i < m_aoAllSkills.Count; i++)
        {
            if(m_aoAllSkills[i].enabled && m_aoAllSkills[i].isTriggerSkillWhenMoving())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Weighting comes from the initial-skills list only, and so does getWeight.
    /// </summary>
    public bool hasWeightedSkills()
    {
        return m_aoInitialSkills.m_bWeighted;
    }
    
    /// <summary>
    /// Matches by ID and returns that entry's weight, or 1 when the skill is not in the initial
    /// list.
    /// </summary>
    public float getWeight(Skill _oSkill)
    {
        for (int i = 0; i < m_aoInitialSkills.m_aaoRewards.Count; i++)
        {
            if (((IIdentifiable)m_aoInitialSkills.m_aaoRewards[i].value).ID.Equals(_oSkill.ID))
            {
                return m_aoInitialSkills.m_aaoRewards[i].p.m_fWeight;
            }
        }

        return 1f;//None weight, weight = 1
    }
    
    /// <summary>
    /// Unregisters from the combat manager and cancels any running trigger before dropping the
    /// clone from the list and destroying it. Null does nothing.
    /// </summary>
    public void removeSkill(Skill _oSkill)
    {
        if(_oSkill != null)
        {
            StateMachineSingleton<CombatManager>.Instance.removeSkillToUpdate(_oSkill);
            cancelIfTriggerSkill(_oSkill);
            m_aoAllSkills.Remove(_oSkill);
            GameObject.Destroy(_oSkill.gameObject);
        }
    }

    public bool hasImminentMultiturnedSkill()
    {
        // Delegates to the "hit" state, which decides whether pending actions are imminent.
        return GameEntity.m_oMachine.getState("hit").GetComponent<EntityStateOnHit>().actionsAreImminent(GameEntity);
    }
    
    public bool hasAnyContinuousSkill()
    {
        if (!GameEntity.m_oCombat.isAlive()) return true; //Return true para no poder descansar entre turnos de enemigos!
        
        // Checks only normal active skills (stumbles included by default) for a continuous
        // animation.
        var aoActiveEntitySkills = getEntityActiveSkills(false, false, false, true);
        for (int i = 0; i < aoActiveEntitySkills.Count; i++)
        {
            if (aoActiveEntitySkills[i].m_bContinuousAnimation) return true;
        }
        return false;
    }

    #endregion

    /// <summary>
    /// Campfire mode builds the campfire skills. It adds the extra-eat skill when the character's
    /// illness status is not OK. Combat mode builds the character's initial skills, or the
    /// component's own list when there is no character. Level-up skills follow for the same mode.
    /// Combat non-crystals also get private escape-grab and unsink clones. Variants are applied
    /// next. AI custom calculations are then repointed to the entity's skills by ID.
    /// </summary>
    public void initializeSkills(bool _bCampfire, bool _bDeleteChildren = false)
    {
        // Only clears the list; clones already under the skill transforms are not destroyed here.
        if(_bDeleteChildren) m_aoAllSkills.Clear();
        if (_bCampfire)
        {
            initializeSkillList(m_aoInitialCampfireSkills.getRewards(), _bCampfire, false);
            if (GameEntity.m_oCharacter != null)
            {
                if (GameEntity.m_oCharacter.m_eStatusIllness != eStatusIllness.OK)
                {
                    initializeSkill(SceneSingleton<Campfire>.Instance.m_oEatExtraSkill, GameEntity, true );
                }
            }
        }
        else
        {
            if (GameEntity.m_oCharacter != null)
            {
                initializeSkillList(GameEntity.m_oCharacter.getInitialRewards(), false);
            }
            else
            {
                initializeSkillList(m_aoInitialSkills.getRewards(), false);
            }
        }

        initializeLevelUpSkills(_bCampfire, false);

        if (!_bCampfire && !GameEntity.isCrystal())
        {
            m_oEscapeGrabSkill = initializeSkill(StateMachineSingleton<CombatManager>.Instance.m_oEscapeGrabSkill, GameEntity, false);
            m_oUnsinkSkill = initializeSkill(StateMachineSingleton<CombatManager>.Instance.m_oUnsinkSkill, GameEntity, false);
        }
        setVariants();
        
        if(GameEntity.m_oCombat != null)
        {
            for (var i = 0; i < GameEntity.m_oCombat.m_aoAICustomCalculations.Count; i++)
            {
                var oAICustomCalculations = GameEntity.m_oCombat.m_aoAICustomCalculations[i];
                for (int j = 0; j < oAICustomCalculations.m_aoSkillsToDo.Count; j++)
                {
                    // Looks each AI skill up again by ID so the calculation holds this entity's
                    // current skill object, not the one it was set up with.
                    var oSkill = GameUtils.getSkillByID(GameEntity, oAICustomCalculations.m_aoSkillsToDo[j].m_oSkill.ID);
                    oAICustomCalculations.m_aoSkillsToDo[j].m_oSkill = oSkill;   //Reassign skill to custom calculations, as the other ones are overwritted in setVariants //This is a HotFix!    
                }

                if (oAICustomCalculations.m_oCondition != null)
                {
                    // Each AI condition is initialized against this component's game object.
                    oAICustomCalculations.m_oCondition.initialize(gameObject);
                }
            }
        }
    }
    
    /// <summary>
    /// Applies each pending variant to the first on-event skill whose ID matches and which has a
    /// variant of that name. That skill is re-owned and its pool is switched to the variant.
    /// Variants not matched there go to the first matching skill in m_aoAllSkills in a second pass.
    /// Matched entries are removed with the index stepped back, and anything still unmatched is
    /// thrown away at the end.
    /// </summary>
    public void setVariants()
    {
        for (int i = 0; i < m_aoSkillVariants.Count; i++)
        {
            for (int j = 0; j < m_aoOnEventSkillList.Count; j++)
            {
                Skill oSkill = m_aoOnEventSkillList[j].getSkill();
                if (oSkill.ID == m_aoSkillVariants[i].m_oSkill.ID && oSkill.getSkillVariant(m_aoSkillVariants[i].m_sVariantName) != null)
                {
                    oSkill.getSkillVariant(m_aoSkillVariants[i].m_sVariantName).initializeVariant(m_aoOnEventSkillList[j]);
                    oSkill.setSkillOwner(GameEntity, GameEntity, true);
                    m_aoOnEventSkillList[j].setVariantsOnPool(m_aoSkillVariants[i].m_sVariantName);
                    m_aoSkillVariants.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }

        for (int i = 0; i < m_aoSkillVariants.Count; i++)
        {
            for (int j = 0; j < m_aoAllSkills.Count; j++)
            {
                if (m_aoAllSkills[j].ID == m_aoSkillVariants[i].m_oSkill.ID && m_aoAllSkills[j].getSkillVariant(m_aoSkillVariants[i].m_sVariantName) != null)
                {
                    m_aoAllSkills[j].getSkillVariant(m_aoSkillVariants[i].m_sVariantName).initializeVariant();
                    m_aoAllSkills[j].setSkillOwner(GameEntity, GameEntity, true);
                    m_aoSkillVariants.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
        //Clear all variants from upgrades!
        m_aoSkillVariants.Clear();
    }

    public void checkSkillForVariants(Skill _oSkill)
    {
        // Looks at the entity's enabled effects plus the generic modifiers, keeping only effects
        // that are skill variants.
        var aoEffects = GameEntity.m_oModifiers.getAllEffectsEnabled(false);
        aoEffects.AddRange(SceneSingleton<GameCommon>.Instance.m_oGenericModifiers);
        aoEffects = GameUtils.checkListWithLambda(aoEffects, (ImpassEffect t)=> { return t.isSkillVariant(); });
        for (int j = 0; j < aoEffects.Count; j++)
        {
            // Only the first variant effect that matches this skill's ID and has a named variant
            // on it is applied; the method then returns.
            if (_oSkill.ID == aoEffects[j].m_oSkill.ID && _oSkill.getSkillVariant(aoEffects[j].m_sVariantName) != null)
            {
                _oSkill.getSkillVariant(aoEffects[j].m_sVariantName).initializeVariant();
                _oSkill.setSkillOwner(GameEntity, GameEntity, true);
                return;
            }
        }
    }
    
    /// <summary>
    /// Always unregisters the skill. Unless _bDontDelete is set, it then finds the first on-event
    /// skill with the same ID and uses one charge when allowed. When the uses reach zero it deletes
    /// that on-event skill, except for OnTriggerEvent types, which stay.
    /// </summary>
    public void removeSkillFromCombatManager(Skill _oSkill, bool _bDontDelete = false)
    {
        StateMachineSingleton<CombatManager>.Instance.removeSkillToUpdate(_oSkill); //Hotfix
        if (!_bDontDelete)
        {
            for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
            {
                if (m_aoOnEventSkillList[i].getSkill().ID == _oSkill.ID)
                {
                    if (m_aoOnEventSkillList[i].canDecreaseUses())
                    {
                        m_aoOnEventSkillList[i].m_iCurrentDuration--;
                    }
                    if (m_aoOnEventSkillList[i].isUsesDurationZero() && m_aoOnEventSkillList[i].m_eOnEventSkillType != eOnEventSkillType.OnTriggerEvent)
                    {
                        deleteOnEventSkill(m_aoOnEventSkillList[i]);
                        return;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The defaults count only stumbles. Callers pass true for each other kind they want.
    /// </summary>
    public List<Skill> getEntityActiveSkills(bool _bCountEvents = false, bool _bCountTriggers = false, bool _bCountMultiturn = false, bool _bCountNormal = false, bool _bCountStumbles = true)
    {
        return StateMachineSingleton<CombatManager>.Instance.getActiveSkills(GameEntity, _bCountEvents, _bCountTriggers, _bCountMultiturn, _bCountNormal, _bCountStumbles);
    }

    /// <summary>
    /// True when some active event skill (stumbles included) is not flagged inactive on death.
    /// </summary>
    public bool hasAnyAvailableEventWhenDies()
    {
        var aoSkills = StateMachineSingleton<CombatManager>.Instance.getActiveSkills(GameEntity, true, false, false, false, true);
        return aoSkills.Where(t => !t.m_bNotActiveOnDeath).Count() > 0;
    }
    
    /// <summary>
    /// A skill flagged as not from an event is never treated as one, even when an on-event skill
    /// shares its ID. isEventSkill does the same ID check without that flag.
    /// </summary>
    public bool isSkillFromAnEvent(Skill _oS)
    {
        if (_oS.m_bNotFromEvent) return false;
        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if (m_aoOnEventSkillList[i].getSkill().ID == _oS.ID) return true;
        }
        return false;
    }

    public ImpassOnEventSkill getSkillEvent(Skill _oS)
    {
        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if (m_aoOnEventSkillList[i].getSkill().ID == _oS.ID)
                return m_aoOnEventSkillList[i];
        }
        return null;
    }
    
    /// <summary>
    /// Only the first on-event skill of the type is checked. Its conditions (with false) give the
    /// answer, and later ones of the same type are never looked at.
    /// </summary>
    public bool isOnEventSkillAvailable(eOnEventSkillType _eType)
    {
        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if(m_aoOnEventSkillList[i].m_eOnEventSkillType == _eType) 
                return m_aoOnEventSkillList[i].conditionsMet(false);
        }
        return false;
    }
    
    /// <summary>
    /// Previews every on-event skill of this type that allows previews, and adds a trigger use
    /// count to those with a trigger step. The (type, skill) pair is held in the preview list only
    /// while this runs. A nested call with the same pair and a non-null skill returns at once. A
    /// null skill never matches, so it is never blocked.
    /// </summary>
    public void calculateOrPreviewEventSkill(eOnEventSkillType _eType, Skill oSkill = null)
    {
        if (!GameEntity.m_oCombat.checkSmartness()) //To avoid recursivity //We need to enable this by passing characters off Smrtness.
        {
            return;
        }
        for (int i = 0; i < m_aeEventSkillTriggeredPreview.Count; i++)
        {
            var aTuple = m_aeEventSkillTriggeredPreview[i];
            if (aTuple.Item1 == _eType && oSkill != null && aTuple.Item2 != null && aTuple.Item2 == oSkill)
            {
                //We SHOULD repeat events of the same events when having two different skills.
                return; //We are executing this already!
            }
        }
        var aTupleToSearch = (_eType, oSkill);
        // The tuple is value-compared, so Remove below drops the first equal entry even if an
        // outer call added the same pair.
        m_aeEventSkillTriggeredPreview.Add((_eType, oSkill));

        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if (m_aoOnEventSkillList[i].m_eOnEventSkillType == _eType && !m_aoOnEventSkillList[i].m_bDontPreviewSkill)
            {
                m_aoOnEventSkillList[i].calculateOnEventSkill();
                if (m_aoOnEventSkillList[i].m_oStepTrigger != null)
                {
                    m_aoOnEventSkillList[i].m_oStepTrigger.addTimesUsedBy(true);
                }
            }
        }

        m_aeEventSkillTriggeredPreview.Remove(aTupleToSearch);
    }
    
    /// <summary>
    /// Runs every on-event skill of this type and returns true if any executed. Each success adds
    /// the pair to the executed list, so later calls with the same non-null skill return false
    /// until removeEventTriggered clears it. Several successes add several copies.
    /// </summary>
    public bool checkOnEventSkill(eOnEventSkillType _eType, Skill oSkill = null)
    {
        bool bResult = false;
        
        for (int i = 0; i < m_aeEventSkillTriggeredExecuted.Count; i++)
        {
            var aTuple = m_aeEventSkillTriggeredExecuted[i];
            if (aTuple.Item1 == _eType && oSkill != null && aTuple.Item2 != null && aTuple.Item2 == oSkill)
            {
                //We SHOULD repeat events of the same events when having two different skills.
                return false; //We are executing this already!
            }
        }
        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if (m_aoOnEventSkillList[i].m_eOnEventSkillType == _eType)
            {
                if (m_aoOnEventSkillList[i].executeSkill(GameEntity))
                {
                    bResult = true;
                    m_aeEventSkillTriggeredExecuted.Add((_eType, oSkill));
                }
            }
        }
        
        return bResult;
    }

    /// <summary>
    /// Drops only the first executed entry of this type, whatever skill it holds. One call per
    /// added entry is needed to clear them all.
    /// </summary>
    public void removeEventTriggered(eOnEventSkillType _eType)
    {
        for (int i = 0; i < m_aeEventSkillTriggeredExecuted.Count; i++)
        {
            if (m_aeEventSkillTriggeredExecuted[i].Item1 == _eType)
            {
                m_aeEventSkillTriggeredExecuted.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it.
    /// </summary>
    public void getAllOnEventSkillOf(eOnEventSkillType _eType, ref List<ImpassOnEventSkill> _aoEvents)
    {
        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if(m_aoOnEventSkillList[i].m_eOnEventSkillType == _eType)
                _aoEvents.Add(m_aoOnEventSkillList[i]);
        }
    }
    
    public bool isEventSkill(Skill _oSkill)
    {
        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            if (m_aoOnEventSkillList[i].getSkill().ID == _oSkill.ID)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Preview mode only records the on-event skill in the modifiers component's preview-removed
    /// list. Otherwise the trigger is cancelled, and the first m_aoAllSkills entry with the skill's
    /// ID is removed. The matching on-event entry, by ID, then has its skill object and pool
    /// destroyed before it leaves the list. A skill that is already null or destroyed ends the call
    /// before anything is changed.
    /// </summary>
    public void deleteOnEventSkill(ImpassOnEventSkill _oOnEventSkill, bool _bPreview = false, bool _bDestroyWhole = false)
    {
        // These checks only log; execution continues past them.
        if(Utils.isNullOrDestroyed(GameEntity)) Debug.LogException(new Exception("Trying to acces a null entity"));
        if(Utils.isNullOrDestroyed(_oOnEventSkill)) Debug.LogException(new Exception("Trying to delete a null onEventSkill in [Entity, "+GameEntity.name+"]"));
        if(Utils.isNullOrDestroyed(_oOnEventSkill.getSkill())) return;
        if (_bPreview)
        {
            if (Utils.isNullOrDestroyed(GameEntity.m_oModifiers))
            {
                Debug.LogException(new Exception("Component EModifiers from [Entity, "+GameEntity.name+"] is null"));
            }
            GameEntity.m_oModifiers.m_aoModifiersRemovedInPreview.Add(_oOnEventSkill);   
            return; //No destroy if we are just previewing!
        }
        
        cancelIfTriggerSkill(_oOnEventSkill.getSkill());
        
        for (int i = 0; i < m_aoAllSkills.Count; i++)
        {
            // Null entries are skipped so the ID comparison below does not dereference them.
            if (m_aoAllSkills[i] ==  null)
            {
                // This is a bug when reloading the run from the start of without items
                continue;
            }
        
            if (m_aoAllSkills[i].ID.Equals(_oOnEventSkill.getSkill().ID))
            {
                m_aoAllSkills.RemoveAt(i);
                break;
            }
        }

        for (int i = 0; i < m_aoOnEventSkillList.Count; i++)
        {
            var oOnEventSkill = m_aoOnEventSkillList[i];
            if (Utils.isNullOrDestroyed(oOnEventSkill)) Debug.LogException(new Exception("OnEventSkill in m_aoOnEventSkillList is null."));
            // Matches on the on-event skill's own ID, not on its skill's ID as the m_aoAllSkills
            // pass above does.
            if (oOnEventSkill != null && oOnEventSkill.hasTheSameID(_oOnEventSkill.m_sID))
            {
                if(Utils.isNullOrDestroyed(oOnEventSkill.getSkill())) Debug.LogException(new Exception("OnEventSkill.getSkill() in m_aoOnEventSkillList is null."));
                cancelIfTriggerSkill(oOnEventSkill.getSkill()); 
                Utils.destroy(oOnEventSkill.getSkill().gameObject);
                if (oOnEventSkill.m_oSkillPool != null)
                {
                    Utils.destroy(oOnEventSkill.m_oSkillPool.gameObject);
                }
                m_aoOnEventSkillList.RemoveAt(i);
                return;
            }
        }
    }

    /* Comprobamos si la OnEventSkill debe de mostrarse, porque no la estamos utilizando en otro momento. Por ejemplo OnDeath vs FinalAction.
     */
    public List<ImpassOnEventSkill> getUIOnEventSkills()
    {
        // Collects every skill under the entity's items root, so an on-event skill whose skill is
        // already there is left out of the UI list.
        Skill[] aoSkills = GameEntity.m_oItemsRoot.GetComponentsInChildren<Skill>();
        //Check if skill is inside this list => The onEventSkill is active by this Event (main).
        return  GameUtils.mixWithLamba(m_aoOnEventSkillList, (ImpassOnEventSkill onevent) => { return !onevent.m_bDontShowInUI && !GameUtils.isIDInSkills(aoSkills, onevent.getSkill().ID); });
    }
    public List<ImpassOnEventSkill> getTeamTurnedOnEventSkills()
    {
        // Keeps only the on-event skills that report being team-turned.
        return GameUtils.mixWithLamba(m_aoOnEventSkillList, (ImpassOnEventSkill oMod) => { return oMod.isTeamTurned(); });
    }
}
