/*
 * Gives each parsed target a copy of a configured skill, either an active Skill or a PassiveSkill.
 * checkStrings resolves the targets and, for area receivers, the area. calculateStep builds
 * preview copies and registers them with the combat manager, and preview shows the active ones.
 * update waits for the timeline before doStep creates the real copies. Every phase first checks
 * validity, which relies on the target list that checkStrings fills.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



public class StepAddSkill : Step
{

    public string m_sTargetsReceiver;
    public MonoBehaviour m_oAddedSkill;
    /// <summary>
    /// When true, each active skill added in doStep is also activated at once; passive skills
    /// ignore it.
    /// </summary>
    public bool m_bExecuteAfterSpawning = false;

    private List<GameEntity> m_aoTargets;
    /// <summary>
    /// Rebuilt on each calculateStep and holds only the active preview copies; passive preview
    /// copies go only to the combat manager's list.
    /// </summary>
    private List<MonoBehaviour> m_aoToPreviewSkills = new List<MonoBehaviour>();

    private Area m_oArea;

    public override bool checkIfStepValid()
    {
        // The step is invalid when the area resolves no targets or when the parsed target list is
        // empty.
        if (m_oArea != null && m_oArea.isTargetEmpty())
        {
            return false;
        }

        return m_aoTargets.Count != 0;
    }

    public override void checkStrings()
    {
        base.checkStrings();
        m_aoTargets = GameUtils.parseEntities(m_sTargetsReceiver, m_oSkill, m_oHolder, m_oOwner);

        if (!Utils.isNullOrEmpty(m_sTargetsReceiver))
        {

            // A receiver string starting with 'a' names an area, which is looked up on the skill;
            // for any other string m_oArea is not set here.
            if (m_sTargetsReceiver[0] == 'a')
            {
                m_oArea = m_oSkill.getArea(m_sTargetsReceiver); ;
            }
        }
    }

    public override void calculateStep()
    {
        if (!checkIfStepValid())
            return;

        base.calculateStep();
        if (m_oArea != null)
        {
            //Aquí miramos si en el área hay algún target.
            m_oArea.m_oTargetFilter.filterTargets(m_oOwner, m_oArea.m_oOrigin.getFirstTargetFromList());
            m_oArea.calculateTargets();
        }

        m_aoToPreviewSkills.Clear();

        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            // An active Skill is checked first, and continue skips the passive branch; an added
            // object of neither type previews nothing.
            Skill oAddedSkill = m_oAddedSkill as Skill;
            if(oAddedSkill!=null)
            {
                Skill oInitializedSkill = m_aoTargets[i].m_oSkills.initializeSkill(oAddedSkill, m_oOwner);
                m_aoToPreviewSkills.Add(oInitializedSkill);
                StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedSkills.Add((m_aoTargets[i], oInitializedSkill));
                oInitializedSkill.setupAllSteps();
                oInitializedSkill.calculateAllSteps();
                continue;
            }
            PassiveSkill oAddedPassiveSkill = m_oAddedSkill as PassiveSkill;
            if (oAddedPassiveSkill != null)
            {
                // Only the ImpassOnEventSkill results are kept. Each one is handed to the AI
                // manager, recorded as previewed, and calculated unless it is flagged not to
                // preview.
                List<ImpassOnEventSkill> aoInitializedPassiveSkill = m_aoTargets[i].m_oSkills.initializePassiveSkill(oAddedPassiveSkill, m_oOwner, true, false).OfType<ImpassOnEventSkill>().ToList();
                for (int j = 0; j < aoInitializedPassiveSkill.Count; j++)
                {
                    SceneSingleton<AIManager>.Instance.takeOnEventSkill(m_aoTargets[i], aoInitializedPassiveSkill[j]);
                    StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnEventSkills.Add((m_aoTargets[i], aoInitializedPassiveSkill[j]));
                    if(!aoInitializedPassiveSkill[j].m_bDontPreviewSkill)
                        aoInitializedPassiveSkill[j].calculateOnEventSkill();
                }
            }
        }
    }

    //Preview
    public override void preview()
    {
        if (!checkIfStepValid())
            return;

        base.preview();
        for (int i = 0; i < m_aoToPreviewSkills.Count; i++)
        {
            Skill oSkill = m_aoToPreviewSkills[i] as Skill;
            if (oSkill != null)
                oSkill.previewAllSteps();
        }
    }

    //Update
    public override void update()
    {
        if (!checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }
        if (m_oTimeline == null)
        {
            doStep();
            m_bFinished = true;
            return;
        }

        m_oTimeline.update();

        if (m_oTimeline.m_iTimedEventsLeft <= 0)
        {
            // With a PlayStep component on the timeline, doStep is not called here; the step still
            // finishes once no timed events remain.
            if (m_oTimeline.GetComponent<PlayStep>() == null)
            {
                doStep();
            }

            m_bFinished = true;
        }
    }

    //DOSTEP
    public override void doStep()
    {

        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            Skill oSkill = m_oAddedSkill as Skill;
            if (oSkill != null)
            {
                // Unlike the preview copies, these are initialized with the extra true flag, and
                // passive skills below use (false, true) rather than the preview's (true, false).
                Skill oInitializedSkill = m_aoTargets[i].m_oSkills.initializeSkill(oSkill, m_oOwner, true);
                if (m_bExecuteAfterSpawning)
                {
                    m_aoTargets[i].m_oSkills.activateSkill(oInitializedSkill, false);
                }
                    continue;
            }

            PassiveSkill oPassiveSkill = m_oAddedSkill as PassiveSkill;
            if (oPassiveSkill != null)
            {
                m_aoTargets[i].m_oSkills.initializePassiveSkill(oPassiveSkill, m_oOwner, false, true);
            }
        }
    }
}
