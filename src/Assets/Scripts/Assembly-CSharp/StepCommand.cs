/*
 * Lets a skill's owner order another entity, the first entity of the follower target, to run its
 * own copy of a skill matched by ID. Once the timeline allows it, doStep activates the follower's
 * skill, and update then watches that commanded skill: it charges the owner's APs once when a
 * target is clicked in it, and it ends or cancels this step according to that skill's state.
 * During AI calculation, calculateStep scores the follower's use of the skill instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepCommand : Step
{
  /// <summary>
  /// checkStrings resolves this into m_oTarget only when it starts with 't'; any other value leaves
  /// m_oTarget null.
  /// </summary>
  public string m_sFollower = "t1";
  public Skill m_oCommandSkill;
  [SerializeField]
  private SoundUnit m_oCommandSound;
  private Skill m_oCommandedSkill;
  /// <summary>
  /// Makes the AP charge and the command sound happen once per activation; activate resets it.
  /// </summary>
  private bool m_bConsumedAPs;
  private Target m_oTarget;

  private GameEntity m_oCurrentPerformer => this.m_oTarget?.getFirstTargetFromList();

  public override bool checkIfStepValid()
  {
    // A null target counts as valid; only a resolved but empty target makes the step invalid.
    return this.m_oTarget == null || !this.m_oTarget.isEmpty();
  }

  public override void checkStrings()
  {
    base.checkStrings();
    if (Utils.isNullOrEmpty(this.m_sFollower) || this.m_sFollower[0] != 't')
      return;
    this.m_oTarget = this.m_oSkill.getTarget(this.m_sFollower);
  }

  public override void activate()
  {
    base.activate();
    this.m_bDoStepDone = false;
    this.m_bConsumedAPs = false;
    this.m_oCommandedSkill = (Skill) null;
  }

  public override void preview()
  {
    if (!this.checkIfStepValid())
      return;
    base.preview();
    // When some step target already charges APs, the command adds no charge of its own here.
    if (this.m_oSkill.anyStepTargetConsumesAP())
      return;
    this.m_oSkill.consumeOwnerAPs(false, false);
  }

  public override void calculateStep()
  {
    if (!this.checkIfStepValid())
      return;
    base.calculateStep();
    if (!AIManager.CALCULATING_SKILL || !((Object) this.m_oCurrentPerformer != (Object) null))
      return;
    Skill skillById = GameUtils.getSkillByID(this.m_oCurrentPerformer, this.m_oCommandSkill.ID);
    if (!((Object) skillById != (Object) null))
      return;
    // The performer's nav mesh obstacle is toggled only if it was on: it is switched off and the
    // mesh rebuilt before scoring, then restored and rebuilt afterwards.
    bool flag = this.m_oCurrentPerformer.m_oCombat.isNavMeshEnabled();
    if (flag)
    {
      this.m_oCurrentPerformer.m_oCombat.enableNavMeshObstacle(false, false, false);
      SceneSingleton<PathfindingManager>.Instance.buildNavMesh();
    }
    // The follower's remaining APs bound the calculated plan, and its last score is passed on as
    // extra score.
    int leftActionPoints = this.m_oCurrentPerformer.m_oCombat.getActionPointsLeft(true);
    SkillExecution skillExecution = SceneSingleton<AIManager>.Instance.calculateSkill(this.m_oCurrentPerformer, skillById, leftActionPoints);
    if (skillExecution != null)
      SceneSingleton<AIManager>.Instance.addExtraScore(skillExecution.m_fLastScore);
    if (!flag)
      return;
    this.m_oCurrentPerformer.m_oCombat.enableNavMeshObstacle(true, false, false);
    SceneSingleton<PathfindingManager>.Instance.buildNavMesh();
  }

  public override void update()
  {
    if (!this.checkIfStepValid())
    {
      this.m_bFinished = true;
    }
    else
    {
      // Cancelling the commanded skill after it has started cancels the whole commanding skill.
      if (this.m_bDoStepDone && this.m_oCommandedSkill.hasCancelled())
      {
        this.m_oSkill.cancelSkill(null);
      }
      else
      {
        // A clicked step target in the commanded skill commits the command, so APs are charged and
        // the sound plays at that point, once.
        if ((Object) this.m_oCommandedSkill != (Object) null && this.m_oCommandedSkill.hasClickedStepTarget() && !this.m_bConsumedAPs)
        {
          this.m_bConsumedAPs = true;
          if (!this.m_oSkill.anyStepTargetConsumesAP())
            this.m_oSkill.consumeOwnerAPs(true, false);
          SceneSingleton<AudioManager>.Instance.playSoundUnit(this.m_oCommandSound, 1f, false, 0, true, false);
        }
        // Finishing its sequence, entering a trigger skill or being disabled each end this step
        // and release the commanded skill.
        if ((Object) this.m_oCommandedSkill != (Object) null && (this.m_oCommandedSkill.hasFinishedSequence() || this.m_oCommandedSkill.isInTriggerSkill() || !this.m_oCommandedSkill.isActiveAndEnabled))
        {
          this.m_bFinished = true;
          this.m_oCommandedSkill = (Skill) null;
        }
        else
        {
          if (this.m_bDoStepDone)
            return;
          if ((Object) this.m_oTimeline == (Object) null)
          {
            this.doStep();
          }
          else
          {
            this.m_oTimeline.update();
            // doStep waits until the timeline has no timed events left and carries no PlayStep
            // component.
            if (this.m_oTimeline.m_iTimedEventsLeft > 0 || !((Object) ((Component) this.m_oTimeline).GetComponent<PlayStep>() == (Object) null))
              return;
            this.doStep();
          }
        }
      }
    }
  }

  public override bool isThinking() => (Object) this.m_oCommandedSkill != (Object) null;

  public override void doStep()
  {
    base.doStep();
    this.m_bDoStepDone = true;
    this.m_oCommandedSkill = GameUtils.getSkillByID(this.m_oCurrentPerformer, this.m_oCommandSkill.ID);
    this.m_oCurrentPerformer.m_oSkills.activateSkill(this.m_oCommandedSkill, false);
  }

  public override bool anyTargetAvailable()
  {
    base.anyTargetAvailable();
    List<GameEntity> aoTargetsAvailable = this.m_oSkill.getTarget(this.m_sFollower).m_aoTargetsAvailable;
    for (int index1 = 0; index1 < aoTargetsAvailable.Count; ++index1)
    {
      GameEntity gameEntity = aoTargetsAvailable[index1];
      // Returns true for the first commandable entity that holds an available skill with
      // m_oCommandSkill's ID; the base result is ignored.
      if (gameEntity.isCommandable())
      {
        for (int index2 = 0; index2 < gameEntity.m_oSkills.m_aoAllSkills.Count; ++index2)
        {
          if (gameEntity.m_oSkills.m_aoAllSkills[index2].ID == this.m_oCommandSkill.ID && gameEntity.m_oSkills.m_aoAllSkills[index2].isAvailable(false))
            return true;
        }
      }
    }
    return false;
  }

  public override string getSkillNotActivatingReason()
  {
    List<GameEntity> aoTargetsAvailable = this.m_oSkill.getTarget(this.m_sFollower).m_aoTargetsAvailable;
    for (int index1 = 0; index1 < aoTargetsAvailable.Count; ++index1)
    {
      GameEntity gameEntity = aoTargetsAvailable[index1];
      if (!gameEntity.isCommandable())
        return gameEntity.getCommandableUnavailableReason();
      for (int index2 = 0; index2 < gameEntity.m_oSkills.m_aoAllSkills.Count; ++index2)
      {
        // Skills are matched by object name here, not by ID, and the first match's reason is
        // returned even if that skill is available; an empty string means nothing was found.
        if (((Object) gameEntity.m_oSkills.m_aoAllSkills[index2]).name == ((Object) this.m_oCommandSkill).name)
          return gameEntity.m_oSkills.m_aoAllSkills[index2].getUnavailableReason();
      }
    }
    return "";
  }

  public override void cancelStep()
  {
    base.cancelStep();
    // Clearing m_bPerformingAction releases the follower from the commanded action.
    if ((Object) this.m_oCurrentPerformer != (Object) null)
      this.m_oCurrentPerformer.m_bPerformingAction = false;
    this.m_oCommandedSkill = (Skill) null;
  }
}
