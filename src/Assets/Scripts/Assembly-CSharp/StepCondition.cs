/*
 * Branches a skill into one of two sequenced states, chosen by whether the first target passes
 * optional filters and an optional condition. setup collects the steps directly under each state.
 * calculateStep puts the chosen branch's leading steps, up to its first StepTarget, into the
 * skill's current steps. doStep re-evaluates the choice, replaces the skill's current steps with
 * the whole branch and activates its state, and update then drives that state until it ends. The
 * last evaluation, kept in m_bTrueOrFalseConditions, decides which state deactivate touches.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepCondition : Step
{
  public string m_sTargetsReceiver = "t1";
  public List<SkillTargetFilterList> m_aoFilters;
  [SerializeReference]
  [SerializeField]
  private Condition m_oConditionFromTargets;
  public SequencedState m_oTrueSequencedState;
  public SequencedState m_oFalseSequencedState;
  private List<Step> m_aoTrueSteps = new List<Step>();
  private List<Step> m_aoFalseSteps = new List<Step>();
  private List<Step> m_aoCurrentSteps = new List<Step>();
  /// <summary>
  /// addCurrentSteps fills this with the chosen branch's first StepTarget, where its leading steps
  /// stop.
  /// </summary>
  public List<StepTarget> m_aoStepTargetsInConditions = new List<StepTarget>();
  private List<GameEntity> m_aoTargets = new List<GameEntity>();
  private List<GameEntity> m_aoAvailable = new List<GameEntity>();
  /// <summary>
  /// true selects the true branch; calculateStep and doStep write it, and update and deactivate
  /// read it.
  /// </summary>
  private bool m_bTrueOrFalseConditions;

  public override void checkStrings()
  {
    base.checkStrings();
    // The step is valid only if at least one entity parses from m_sTargetsReceiver, and only the
    // first is tested.
    this.m_aoTargets = GameUtils.parseEntities(this.m_sTargetsReceiver, this.m_oSkill, this.m_oHolder, this.m_oOwner);
  }

  public override void setup()
  {
    base.setup();
    this.m_aoTrueSteps.Clear();
    this.m_aoTrueSteps.AddRange((IEnumerable<Step>) Utils.getFirstComponentsInChildren<Step>(this.m_oTrueSequencedState.transform));
    this.m_aoFalseSteps.Clear();
    this.m_aoFalseSteps.AddRange((IEnumerable<Step>) Utils.getFirstComponentsInChildren<Step>(this.m_oFalseSequencedState.transform));
    // Only the steps before each branch's first StepTarget are set up here; the StepTarget and the
    // steps after it are not.
    for (int index = 0; index < this.m_aoTrueSteps.Count && !(this.m_aoTrueSteps[index] is StepTarget); ++index)
      this.m_aoTrueSteps[index].setup();
    for (int index = 0; index < this.m_aoFalseSteps.Count && !(this.m_aoFalseSteps[index] is StepTarget); ++index)
      this.m_aoFalseSteps[index].setup();
  }

  public override void deactivate()
  {
    base.deactivate();
    // Only the branch picked by the last evaluation is deactivated; the other state is left
    // untouched.
    if (this.m_bTrueOrFalseConditions)
      this.m_oTrueSequencedState.deactivate();
    else
      this.m_oFalseSequencedState.deactivate();
  }

  public override void calculateStep()
  {
    if (!this.checkIfStepValid())
      return;
    base.calculateStep();
    // The branch can differ between evaluations, so each calculation re-evaluates it before
    // rebuilding the skill's current steps.
    this.m_bTrueOrFalseConditions = this.areConditionsTrue();
    this.addCurrentSteps();
    foreach (Step aoCurrentStep in this.m_aoCurrentSteps)
      aoCurrentStep.calculateStep();
  }

  public override void cleanCurrentPerformer()
  {
    base.cleanCurrentPerformer();
    foreach (Step aoTrueStep in this.m_aoTrueSteps)
      aoTrueStep.cleanCurrentPerformer();
    foreach (Step aoFalseStep in this.m_aoFalseSteps)
      aoFalseStep.cleanCurrentPerformer();
  }

  public override void cleanStep()
  {
    base.cleanStep();
    // Every step in both branches is cleaned, deactivated and has its setup reset, whichever
    // branch ran.
    this.m_aoTrueSteps.ForEach((System.Action<Step>) (_oStep =>
    {
      _oStep.cleanStep();
      _oStep.deactivate();
      _oStep.resetSetupStep();
    }));
    this.m_aoFalseSteps.ForEach((System.Action<Step>) (_oStep =>
    {
      _oStep.cleanStep();
      _oStep.deactivate();
      _oStep.resetSetupStep();
    }));
  }

  public override void cancelStep()
  {
    base.cancelStep();
    this.m_aoTrueSteps.ForEach((System.Action<Step>) (_oStep => _oStep.cancelStep()));
    this.m_aoFalseSteps.ForEach((System.Action<Step>) (_oStep => _oStep.cancelStep()));
  }

  public override void preview()
  {
    if (!this.checkIfStepValid())
      return;
    base.preview();
    for (int index = 0; index < this.m_aoCurrentSteps.Count; ++index)
      this.m_aoCurrentSteps[index].preview();
  }

  public override void doStep()
  {
    base.doStep();
    this.m_bTrueOrFalseConditions = this.areConditionsTrue();
    // Unlike addCurrentSteps, this replaces the skill's current steps outright with every step of
    // the chosen branch, StepTargets included.
    this.m_oSkill.m_aoCurrentSteps.Clear();
    if (this.m_bTrueOrFalseConditions)
    {
      for (int index = 0; index < this.m_aoTrueSteps.Count; ++index)
        this.m_oSkill.m_aoCurrentSteps.Add(this.m_aoTrueSteps[index]);
    }
    else
    {
      for (int index = 0; index < this.m_aoFalseSteps.Count; ++index)
        this.m_oSkill.m_aoCurrentSteps.Add(this.m_aoFalseSteps[index]);
    }
    if (this.m_bTrueOrFalseConditions)
    {
      this.m_oTrueSequencedState.initialize(false);
      this.m_oTrueSequencedState.m_oParentState = (State) null;
      this.m_oTrueSequencedState.activate(true);
    }
    else
    {
      this.m_oFalseSequencedState.initialize(false);
      this.m_oFalseSequencedState.m_oParentState = (State) null;
      this.m_oFalseSequencedState.activate(true);
    }
  }

  public override void update()
  {
    if (!this.checkIfStepValid())
    {
      this.m_bFinished = true;
    }
    else
    {
      base.update();
      if (!this.m_bDoStepDone)
      {
        if ((Object) this.m_oTimeline == (Object) null)
        {
          this.doStep();
        }
        else
        {
          this.m_oTimeline.update();
          if (this.m_oTimeline.m_iTimedEventsLeft > 0 || !((Object) ((Component) this.m_oTimeline).GetComponent<PlayStep>() == (Object) null))
            return;
          this.doStep();
        }
      }
      else if (this.m_bTrueOrFalseConditions)
      {
        this.m_oTrueSequencedState.update();
        // The branch counts as done when its sequence has finished or its state is no longer
        // active and enabled.
        if (!this.m_oTrueSequencedState.hasFinishedSequence() && ((Behaviour) this.m_oTrueSequencedState).isActiveAndEnabled)
          return;
        this.m_bFinished = true;
      }
      else
      {
        this.m_oFalseSequencedState.update();
        if (!this.m_oFalseSequencedState.hasFinishedSequence() && ((Behaviour) this.m_oFalseSequencedState).isActiveAndEnabled)
          return;
        this.m_bFinished = true;
      }
    }
  }

  /// <summary>
  /// m_aoTargets[0] is read when evaluating, so this check must pass first.
  /// </summary>
  public override bool checkIfStepValid() => this.m_aoTargets.Count > 0;

  private void addCurrentSteps()
  {
    // Steps of both branches are removed first, so repeated calculations, possibly picking the
    // other branch, leave no stale or duplicated entries.
    for (int index = 0; index < this.m_aoTrueSteps.Count; ++index)
      this.m_oSkill.m_aoCurrentSteps.remove<Step>(this.m_aoTrueSteps[index]);
    for (int index = 0; index < this.m_aoFalseSteps.Count; ++index)
      this.m_oSkill.m_aoCurrentSteps.remove<Step>(this.m_aoFalseSteps[index]);
    this.m_aoCurrentSteps.Clear();
    this.m_aoStepTargetsInConditions.Clear();
    if (this.m_bTrueOrFalseConditions)
    {
      for (int index = 0; index < this.m_aoTrueSteps.Count; ++index)
      {
        // Steps are copied in order until the first StepTarget, which is recorded instead and
        // stops the copy; e.g. branch [A, B, StepTarget, C] adds A and B and records the
        // StepTarget.
        if (this.m_aoTrueSteps[index] is StepTarget stepTarget)
        {
          this.m_aoStepTargetsInConditions.Add(stepTarget);
          break;
        }
        this.m_oSkill.m_aoCurrentSteps.Add(this.m_aoTrueSteps[index]);
      }
    }
    else
    {
      for (int index = 0; index < this.m_aoFalseSteps.Count; ++index)
      {
        if (this.m_aoFalseSteps[index] is StepTarget stepTarget)
        {
          this.m_aoStepTargetsInConditions.Add(stepTarget);
          break;
        }
        this.m_oSkill.m_aoCurrentSteps.Add(this.m_aoFalseSteps[index]);
      }
    }
  }

  private bool checkCondition()
  {
    // With no condition set, only the filters decide the result.
    if (GameUtils.isNullOrEmpty(this.m_oConditionFromTargets))
      return true;
    this.m_oConditionFromTargets.initialize(this.m_aoTargets[0].gameObject);
    return this.m_oConditionFromTargets.isMet(null);
  }

  private void filter()
  {
    this.m_aoAvailable.Clear();
    // Filters are applied to every combat entity with eSkillTargetFilter.NONE, giving the set that
    // the first target must belong to.
    this.m_aoAvailable.AddRange((IEnumerable<GameEntity>) GameUtils.filterTargets(StateMachineSingleton<CombatManager>.Instance.getAllEntities(), this.m_oHolder, this.m_oOwner, this.m_aoFilters, this.m_oSkill, eSkillTargetFilter.NONE));
  }

  private bool areConditionsTrue()
  {
    // An empty filter list skips this check; otherwise a first target missing from the filtered
    // set returns false without testing the condition.
    if (this.m_aoFilters.Count > 0)
    {
      this.filter();
      if (!this.m_aoAvailable.Contains(this.m_aoTargets[0]))
        return false;
    }
    return this.checkCondition();
  }
}
