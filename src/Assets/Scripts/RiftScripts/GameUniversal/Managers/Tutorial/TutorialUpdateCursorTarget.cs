/*
 * On activation, builds a TutorialChecker holding the cursor targets the player must use for the
 * chosen tutorial event. It also sets flags such as accept-key use, shortcut number and
 * position-click handling, then hands the checker to the ongoing tutorial through setPopUp. It
 * reads popups created by TutorialShowText or TutorialShowPosition, so those events must have
 * played first. update marks the behavior finished once the checker reports m_bActivated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialUpdateCursorTarget : Behavior
{
    public eTutorialEvent m_eTutorialEvent;
    public Skill m_oSkill;
    public GameEntity m_oEntityPrefab;
    public bool m_bTargetClickedWithEnter;
    public TutorialShowText m_oTutorialShowTextEvent;
    public TutorialShowPosition m_oTutorialShowPositionEvent;
    public TutorialShowScreenCursorTarget m_oTutorialShowScreenEvent;

    /// <summary>
    /// Created anew on every activate; until then it is null, which isFinished treats as not
    /// finished.
    /// </summary>
    private Tutorial.TutorialChecker m_oTutorialPopUp;


    public override void activate()
    {
        base.activate();

        setCursorTarget();
    }

    private void setCursorTarget()
    {
        m_oTutorialPopUp = new Tutorial.TutorialChecker();
        if (m_eTutorialEvent == eTutorialEvent.Continue)//con el boton continue
        {
            // Includes inactive children when finding the continue button's CursorTarget, since
            // TutorialShowText may have hidden the button.
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(m_oTutorialShowTextEvent.m_oTutorialPopUp.m_oContinueButton.GetComponentInChildren<CursorTarget>(true));
            m_oTutorialPopUp.m_bEnableAcceptKey = true;
        }
        else if (m_eTutorialEvent == eTutorialEvent.Position)
        {
            // Position and SkillCustomPath both use the TutorialShowPosition popup's target and
            // differ only in flags.
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(m_oTutorialShowPositionEvent.m_oTutorialPopUp.m_oCursorTarget);
            m_oTutorialPopUp.m_bHideCursorTarget = true;
            m_oTutorialPopUp.m_bPositionClick = true;
        }
        else if (m_eTutorialEvent == eTutorialEvent.SkillCustomPath)
        {
            m_oTutorialPopUp.m_bSkillCustomPath = true;
            m_oTutorialPopUp.m_bDisableCursorManagerWhenClick = true;
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(m_oTutorialShowPositionEvent.m_oTutorialPopUp.m_oCursorTarget);
        }
        else if (m_eTutorialEvent == eTutorialEvent.Skill)
        {
            // First() throws InvalidOperationException when no button's skill name matches, so
            // that skill's button must exist at activation. The shortcut copied is the one
            // ActionUI stored on the skill.
            ActionUI oSkillTarget = SceneSingleton<CombatUI>.Instance.m_aoActionUI.Where(target => GameUtils.getSkillName(target.m_oSkill) == GameUtils.getSkillName(m_oSkill)).First();
            m_oTutorialPopUp.m_iShortcut = oSkillTarget.m_oSkill.m_iShortcutNumber;
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(oSkillTarget.GetComponentInChildren<CursorTarget>(true));
        }
        else if (m_eTutorialEvent == eTutorialEvent.EntityTarget)
        {
            // Adds every mesh cursor target plus the main one, so clicking any part of the entity
            // counts. First() throws when the entity is absent.
            GameEntity oEntityTarget = StateMachineSingleton<CombatManager>.Instance.getAllEntities().Where(target => target.ID == m_oEntityPrefab.ID).First();
            m_oTutorialPopUp.m_aoTutorialCursorTarget.AddRange(oEntityTarget.m_oSelectable.m_aoCursorTargetMesh);
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(oEntityTarget.m_oSelectable.m_oCursorTarget);
            m_oTutorialPopUp.m_bEnableAcceptKey = m_bTargetClickedWithEnter;
        }
        else if (m_eTutorialEvent == eTutorialEvent.WoodButton)
        {
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(SceneSingleton<CombatUI>.Instance.m_oAddWoodButton.GetComponent<CursorTarget>());
        }
        else if(m_eTutorialEvent == eTutorialEvent.Pathfinding)
        {
            MoveActionUI oMovementTarget = SceneSingleton<CombatUI>.Instance.m_oMoveActionUI;
            // Movement uses a fixed shortcut of 1 instead of reading one from a skill.
            m_oTutorialPopUp.m_iShortcut = 1;
            m_oTutorialPopUp.m_aoTutorialCursorTarget.Add(oMovementTarget.GetComponentInChildren<CursorTarget>(true));
        }
        // An event type matching none of the branches still passes on an empty checker.
        TutorialManager.Instance.m_oOnGoingTutorial.setPopUp(m_oTutorialPopUp);
    }

    public override void update()
    {
        base.update();
        // Called each tick after activate, so the checker is already set here.
        if (m_oTutorialPopUp.m_bActivated)
        {
            m_bFinished = true;
        }
    }

    public bool isFinished()
    {
        if (m_oTutorialPopUp == null)
        {
            return false;
        }
        return m_oTutorialPopUp.m_bActivated;
    }
}
