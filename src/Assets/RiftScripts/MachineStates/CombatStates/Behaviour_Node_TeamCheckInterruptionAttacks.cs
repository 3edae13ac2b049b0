/*
 * At most one interruption attack per activation is chosen from the team that is not currently
 * acting, and its outcome is resolved once enough actions have been executed. activate lists the
 * eligible entities of that team, asks AIManager for each one's available interruption skills,
 * weights them by m_fInterruptionSkillProbability and picks one at random. In tutorials a preset
 * pair from setTutorialAction is played instead. setCurrentSkill activates the skill, shows its UI
 * and records how many executed actions end it. update counts down against
 * CombatManager.m_aoActionsExecuted, then resumes or idles the actor. checkDeactivationOfSkill
 * clears it early.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

public class TeamCheckInterruptionAttacks:Behavior
{
    public class EntityInterruptionAttackApply
    {
        public GameEntity m_oActor;
        public Skill m_oInterruptionSkill;
        public EntityInterruptionAttackApply(GameEntity _oActor,Skill _oInterruptionSkill)
        {
            m_oActor=_oActor;
            m_oInterruptionSkill=_oInterruptionSkill;
        }
        public EntityInterruptionAttackApply(EntityInterruptionAttackApply _oApply)
        {
            m_oActor=_oApply.m_oActor;
            m_oInterruptionSkill=_oApply.m_oInterruptionSkill;
        }
    }

    EntityInterruptionAttackApply m_oCurrentInterruption;
    /// <summary>
    /// Value of m_aoActionsExecuted at which the interruption resolves; set in setCurrentSkill.
    /// </summary>
    int m_iNeededExecutedSkills;
    List<ProbabilityPair<EntityInterruptionAttackApply>> m_aoEntitiesInterruptionSkillsApply=new List<ProbabilityPair<EntityInterruptionAttackApply>>();
    /// <summary>
    /// When true, update resolves the interruption without waiting for the action count; activate
    /// resets it to false.
    /// </summary>
    public bool m_bForce=false;
    public EntityInterruptionAttackApply m_oTutorialApply;
    bool m_bForceApplyTutorialAction=false;

    public bool IsPlayingInterruptionSkill
    {
        get
        {
            return m_oCurrentInterruption!=null;
        }
    }

    /// <summary>
    /// Any interruption still held from an earlier run is dropped without removing its UI or
    /// resetting its facing.
    /// </summary>
    public override void activate()
    {
        base.activate();
        m_bForce=false;
        m_aoEntitiesInterruptionSkillsApply.Clear();
        m_oCurrentInterruption=null; ;
        if(SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene()||m_bForceApplyTutorialAction)
        {
            // The stored pair is copied before it is played and then cleared, so it plays at most
            // once.
            if(m_oTutorialApply!=null)
            {
                setCurrentSkill(new EntityInterruptionAttackApply(m_oTutorialApply));
                m_oTutorialApply=null;
            }
            m_bForceApplyTutorialAction=false;
            return;
        }
        Team oNotTeam=StateMachineSingleton<CombatManager>.Instance.getNotCurrentTeam();
        List<GameEntity> listOLDTargets=oNotTeam.getMembers();
        if(!oNotTeam.m_bHumanTeam)
        {
            List<GameEntity> listEntityObstacles=StateMachineSingleton<CombatManager>.Instance.getAllTypeTargets(eEntityType.OBJECT,true);
            for(int i=0;i<listEntityObstacles.Count;i++)
            {
                if(!listOLDTargets.Contains(listEntityObstacles[i]))
                    listOLDTargets.Add(listEntityObstacles[i]);
            }
        }
        for(int i=0;i<listOLDTargets.Count;i++)
        {
            GameEntity oTarget=listOLDTargets[i];
            // Candidates must not be stunned, must not be projectiles, must have skills, must be
            // alive and must not already be inside a multiturn skill.
            if(!oTarget.m_oModifiers.hasStatus(eStatus.Stunned,false)&&!oTarget.isProjectile()&&oTarget.m_oSkills!=null&&oTarget.m_oCombat.isAlive()&&!oTarget.m_oSkills.inMultiturn())
            {
                List<Skill> aoInterruptionSkills=SceneSingleton<AIManager>.Instance.calculateAvailableInterruptionSkills(oTarget);
                for(int sk=0;sk<aoInterruptionSkills.Count;sk++)
                {
                    if(aoInterruptionSkills[sk]!=null)
                    {
                        // An entity in a hole may only use skills that contain an EXIT_HOLE combat
                        // action.
                        if(oTarget.isInHole())
                        {
                            if(aoInterruptionSkills[sk].getActions().Where(t=>t.isCombatAction(eActionTypeCombat.EXIT_HOLE)).Count()<=0)
                            {
                                continue;
                            }
                        }
                        ProbabilityUtils.Add(m_aoEntitiesInterruptionSkillsApply,new EntityInterruptionAttackApply(oTarget,aoInterruptionSkills[sk]),aoInterruptionSkills[sk].m_fInterruptionSkillProbability);
                    }
                }
            }
        }
        // Weights are normalised across all candidates before the weighted pick; if there are
        // none, no interruption is set and the next update finishes the node.
        ProbabilityUtils.normalizeProbabilities(m_aoEntitiesInterruptionSkillsApply);
        if(m_aoEntitiesInterruptionSkillsApply.Count>0)
        { 
            setCurrentSkill(ProbabilityUtils.getRandom(m_aoEntitiesInterruptionSkillsApply,"NODE","[TeamCheckInterruptionAttacks] Select entity"));
        }
     
    }

    

    public override void update()
    {
        base.update();
        if(m_oCurrentInterruption!=null)
        {
            if(StateMachineSingleton<CombatManager>.Instance.isActingFinished())
            {
                // Worked example: with 3 actions executed at activation and m_iActionsToExecute 2,
                // the target is 5; after 4 executed actions the UI shows 1 turn left, and the
                // check below passes at 5.
                m_oCurrentInterruption.m_oActor.m_oCombat.setAttackInterruptionUITurnsLeft(m_iNeededExecutedSkills-StateMachineSingleton<CombatManager>.Instance.m_aoActionsExecuted);

                if(m_bForce||(StateMachineSingleton<CombatManager>.Instance.m_aoActionsExecuted>m_iNeededExecutedSkills-1))
                {
                    GameEntity _oActor=m_oCurrentInterruption.m_oActor;
                    if(_oActor!=null)
                    {
                        bool bIdle=false;
                        if(_oActor.m_oCombat.isAlive())
                        {
                            // Only a living actor inside a multiturn skill is handled: it returns
                            // to its "skill" state if the skill still has targets, the actor is
                            // not stunned and the multiturn is available; otherwise it leaves the
                            // multiturn and goes idle.
                            if(_oActor.m_oSkills?.inMultiturn()??false)
                            {
                                bIdle=true;
                                if(_oActor.m_oSkills.m_oActiveSkill!=null&&_oActor.m_oSkills.m_oActiveSkill.areTargetsStillAvailable()&&
                                    !_oActor.m_oModifiers.hasStatus(eStatus.Stunned,false)&&
                                    _oActor.m_oSkills.m_oActiveSkill.isMultiturnAvailable())
                                {
                                    _oActor.m_oMachine.getState("skill").changeToMe();
                                    bIdle=false;
                                }
                            }
                        }
                        if(bIdle)
                        {
                            _oActor.m_oSkills.deactivateMultiturnSkill();
                            _oActor.m_oVisual.playAnimationIdle();
                            _oActor.m_oMachine.toIdle();
                        }
                        _oActor.m_oCombat.removeAttackInterruptionUI();
                    }
                    setCurrentSkill(null);
                }
            }
        }
        else
        {
            // With no interruption left, whether it resolved or none was chosen, the node
            // finishes.
            m_bFinished=true;
        }
    }

    void setCurrentSkill(EntityInterruptionAttackApply _oInterruption)
    {
        if(_oInterruption!=null)
        {
            GameEntity _oActor=_oInterruption.m_oActor;
            Skill _oSkill=_oInterruption.m_oInterruptionSkill;
            _oActor.m_oSkills.activateSkill(_oSkill);
            _oActor.m_oCombat.addAttackInterruptionUI();
            // The icon moves to the "t1" target only if the skill asks for it and both the icon
            // and the target exist.
            if(_oSkill.m_bUIFollowTarget&&_oActor.m_oElementUI.m_oInterruptionAttackIcon!=null&&_oSkill.getTarget("t1")!=null)
            {
                _oActor.m_oElementUI.m_oInterruptionAttackIcon.transform.position=_oSkill.getTarget("t1").getPosition().toVector3xz();
            }
            _oActor.m_oCombat.setAttackInterruptionUITurnsLeft(_oSkill.m_iActionsToExecute);
            // Facing stays fixed while the interruption is pending; clearing the interruption with
            // null releases it for the previous actor.
            _oActor.m_oVisual.m_bTemporalFixedFacing=true;
            // The target count is taken from the current count, so the UI countdown and the check
            // in update both measure from this moment.
            m_iNeededExecutedSkills=StateMachineSingleton<CombatManager>.Instance.m_aoActionsExecuted+_oSkill.m_iActionsToExecute;
        }
        else if(m_oCurrentInterruption!=null)
        {
            m_oCurrentInterruption.m_oActor.m_oVisual.m_bTemporalFixedFacing=false;
        }
        m_oCurrentInterruption=_oInterruption;
    }

    /// <summary>
    /// The skill is precalculated as an AI skill aimed at _vPos, and a temporary AICalculation
    /// stays registered with AIManager for the duration of that calculation.
    /// </summary>
    public void setTutorialAction(GameEntity _oActor,Skill _oInterruptionSkill,Vector2 _vPos,bool _bForceApplyTutorialAction=false)
    {
        m_bForceApplyTutorialAction=_bForceApplyTutorialAction;
        m_oTutorialApply=new EntityInterruptionAttackApply(_oActor,_oInterruptionSkill);

        AIManager.AICalculation oCalculation=new AIManager.AICalculation();
        SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(oCalculation);

        _oInterruptionSkill.setIsAI(true);
        _oInterruptionSkill.getStepTargets()[0].setup();
        _oInterruptionSkill.getStepTargets()[0].setIndividualTarget(_vPos);
        _oInterruptionSkill.calculateAllSteps();
        // The calculated steps are cancelled and the dictionaries cleared, so the skill starts
        // fresh when setCurrentSkill activates it.
        _oInterruptionSkill.cancelStepsAndEvents();
        _oInterruptionSkill.clearDictionaries();

        SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(oCalculation);

        // Passing _bForceApplyTutorialAction plays the stored pair even outside an active
        // tutorial; if neither applies, the pair stays stored for a later activate.
        activate();
    }

    /// <summary>
    /// Skills are matched by ID; a match removes the UI and clears the interruption, so the next
    /// update finishes the node.
    /// </summary>
    public void checkDeactivationOfSkill(Skill _oSkill)
    {
        if(m_oCurrentInterruption!=null&&_oSkill.ID==m_oCurrentInterruption.m_oInterruptionSkill.ID)
        {
            m_oCurrentInterruption.m_oActor.m_oCombat.removeAttackInterruptionUI();
            setCurrentSkill(null);
        }
    }

}
