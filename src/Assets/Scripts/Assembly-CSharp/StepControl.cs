/*
 * Hands control of the first entity in the target named by m_sTargetToControl to the skill's
 * owner, passing this step along as the controller. After doStep sets control and deselects the
 * owner, update waits while the owner is still controlling. When control ends, the step finishes
 * if APs were charged through consumeAPsController and otherwise cancels the skill.
 */
using System;
using UnityEngine;

public class StepControl : Step
{
  public string m_sTargetToControl = "t1";
  public StepControl.eControlLimits m_eControlLimits;
  public int m_iMaximumAPsUsed = 1;
  private bool m_bConsumedAPs;
  private Target m_oTarget;

  /// <summary>
  /// Unlike StepCommand, a missing target is invalid here as well as an empty one.
  /// </summary>
  public override bool checkIfStepValid() => this.m_oTarget != null && !this.m_oTarget.isEmpty();

  public override void checkStrings()
  {
    base.checkStrings();
    this.m_oTarget = this.m_oSkill.getTarget(this.m_sTargetToControl);
  }

  public override void activate()
  {
    if (!this.checkIfStepValid())
      return;
    base.activate();
    this.m_bConsumedAPs = false;
  }

  public override void update()
  {
    if (!this.checkIfStepValid())
    {
      this.m_bFinished = true;
    }
    else
    {
      if (!this.m_bDoStepDone)
      {
        if ((UnityEngine.Object) this.m_oTimeline == (UnityEngine.Object) null)
        {
          this.doStep();
        }
        else
        {
          this.m_oTimeline.update();
          if (this.m_oTimeline.m_iTimedEventsLeft > 0 || !((UnityEngine.Object) ((Component) this.m_oTimeline).GetComponent<PlayStep>() == (UnityEngine.Object) null))
            return;
          this.doStep();
        }
      }
      else
      {
        if (this.m_oOwner.isControlling())
          return;
        if (this.m_bConsumedAPs)
          this.m_bFinished = true;
        else
          this.m_oSkill.cancelSkill(null);
      }
    }
  }

  public void consumeAPsController(bool _bPreview)
  {
    if (_bPreview)
    {
      this.m_oSkill.consumeOwnerAPs(false, false);
    }
    else
    {
      // Real consumption happens at most once per activation; preview calls are not limited.
      if (this.m_bConsumedAPs)
        return;
      this.m_oSkill.consumeOwnerAPs(true, false);
      this.m_bConsumedAPs = true;
    }
  }

  public void cancelSkillController() => this.m_oSkill.cancelSkill(null);

  public override void doStep()
  {
    base.doStep();
    this.m_oTarget?.getFirstTargetFromList()?.setControl(this.m_oOwner, this);
    this.m_oOwner.m_oSelectable.setSelected(false);
  }

  public override void cancelStep()
  {
    base.cancelStep();
    this.m_oTarget?.getFirstTargetFromList()?.resetControl(true);
  }

  /// <summary>
  /// Example: EXCLUDE_SKILLS | LIMIT_APS is 12, and 12 &amp; 8 = 8, so APs count as limited.
  /// </summary>
  private bool areAPsLimited() => (this.m_eControlLimits & StepControl.eControlLimits.LIMIT_APS) != 0;

  [Serializable]
  public class Control
  {
    public StepControl.eControlLimits m_eControlLimits;
    public int m_iMaximumAPsUsed = 1;
  }

  /// <summary>
  /// No member has the value 0, so a field left at its default carries no flags.
  /// </summary>
  [Flags]
  public enum eControlLimits
  {
    EXCLUDE_PATHFINDING = 2,
    EXCLUDE_SKILLS = 4,
    LIMIT_APS = 8,
    FORCE_CHANGE_HIT_POSITION = 16,
  }
}
