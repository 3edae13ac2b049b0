/*
 * Chooses skills and targets for AI-controlled combat entities by simulating each candidate skill
 * and scoring what it would do. AIManager is a scene singleton whose public methods each build a
 * fresh AICalculation for one entity. The calculation pushes itself onto m_aoCurrentCalculations
 * while it simulates and removes itself afterwards, and the take* forwarders send each damage,
 * heal, effect, status, blight, grab or extra-score event to the most recently pushed calculation.
 * That calculation turns events into Score entries and builds a tree of AIScores nodes with one
 * level per StepTarget of the skill, prunes the tree by taunt and, for smart-scored skills, by
 * best total, then picks targets down the tree by weighted random draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the tuning values used as score units and the stack of running calculations; every
/// forwarding method returns without effect when that stack is empty.
/// </summary>
public class AIManager : SceneSingleton<AIManager>
{
    /// <summary>
    /// True while at least one AICalculation is inside its simulation window; cannotTakeScore
    /// relies on it to ignore events raised outside a calculation.
    /// </summary>
    public static bool CALCULATING_SKILL { get { return SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Count > 0; } }

    public const float METERS_UNTIL_RANGED_ARE_NEAR_OTHERS = 2f;

    [Header("Type of Scores")]
    [SerializeField] private float m_fDeadEnemiesScore = 10f;
    /// <summary>
    /// Flat unit added or subtracted for each effect, status or on-event skill before the affected
    /// entity's score multiplier is applied; e.g. 2 on an opponent's negative status gives +2 times
    /// that multiplier.
    /// </summary>
    [SerializeField] private float m_fModifiersScore = 2f;
    [SerializeField] private float m_fTriggerSkillScore = 10f;
    /// <summary>
    /// Unit used by takeGrab: added for a grabbed opponent, subtracted for a grabbed friend.
    /// </summary>
    [SerializeField] private float m_fGrabbingSkillScore = 1f;
    public float m_fAIThreat = 10f;
    /// <summary>
    /// Stack of calculations in progress; only the last entry receives forwarded events. Each
    /// AICalculation entry point adds itself before simulating and removes itself after, so an
    /// inner calculation gets the events while it runs and the outer one gets them again
    /// afterwards.
    /// </summary>
    public List<AICalculation> m_aoCurrentCalculations = new List<AICalculation>();

    /// <summary>
    /// Evaluates every usable skill of the entity as if it stood at _vMovedPosition with _APsLeft
    /// action points; _bJustRangedSkills skips skills that use pathfinding. The returned
    /// calculation's m_oBestSkill stays null when no skill has a scoring target combination.
    /// </summary>
    public AICalculation calculateBestAvailableSkill(GameEntity _oGameEntity, Vector2 _vMovedPosition, int _APsLeft, bool _bJustRangedSkills)
    {
        AICalculation oCalculation = new AICalculation(_oGameEntity);
        oCalculation.calculateBestSkill(_vMovedPosition, _APsLeft, _bJustRangedSkills);
        return oCalculation;
    }

    /// <summary>
    /// Returns the entity's interruption skills that pass their probability roll, are available and
    /// have at least one complete scoring target set.
    /// </summary>
    public List<Skill> calculateAvailableInterruptionSkills(GameEntity _oGameEntity)
    {
        AICalculation oCalculation = new AICalculation(_oGameEntity);
        return oCalculation.getInterruptionSkills();
    }

    /// <summary>
    /// Scores one given skill; the result is null when it is an interruption skill, is unavailable
    /// with _APsLeft, or has no scoring target combination.
    /// </summary>
    public SkillExecution calculateSkill(GameEntity _oGameEntity, Skill _oSkill, int _APsLeft)
    {
        AICalculation oCalculation = new AICalculation(_oGameEntity);
        return oCalculation.calculateSkill(_oSkill, _APsLeft);
    }

    /// <summary>
    /// The action point check happens here before an AICalculation is built, so a skill that costs
    /// too much never triggers a simulation.
    /// </summary>
    public bool isSkillAvailableInPosition(Skill _oSkill, GameEntity _oGameEntity, int _APsLeft, Vector2 _vMovedPosition)
    {
        if (_oSkill.m_iActionPoints > _APsLeft) { return false; }

        AICalculation oCalculation = new AICalculation(_oGameEntity);
        return oCalculation.isSkillAvailableInPosition(_oSkill, _APsLeft, _vMovedPosition);
    }

    /// <summary>
    /// Checks only whether the skill still has a complete scoring target tree; availability and
    /// action points are not evaluated on this path.
    /// </summary>
    public bool isSkillAvailableForRepeating(Skill _oSkill, GameEntity _oGameEntity)
    {
        AICalculation oCalculation = new AICalculation(_oGameEntity);
        return oCalculation.getRepeatableSkillCalculation(_oSkill);
    }

    /// <summary>
    /// Returns true outside a calculation; inside one it reports whether the innermost calculation
    /// still has smartness left. That counter is reloaded from the entity's m_iSmartness after each
    /// candidate target or point is tried.
    /// </summary>
    public bool canCheckFurtherSmartness()
    {
        if (m_aoCurrentCalculations.Count == 0) { return true; }

        return m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].m_iAIMainEntitySmartness > 0;
    }

    /// <summary>
    /// Forwards a simulated damage event to the innermost calculation; outside any calculation the
    /// event is dropped. The forwarders below follow the same rule.
    /// </summary>
    public void takeDamage(GameEntity _oAttacker, GameEntity _oDamagedEntity, Damage _oDamage)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeDamage(_oAttacker, _oDamagedEntity, _oDamage);
    }

    public void takeHeal(GameEntity _oEntityHealed, float _fValue)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeHeal(_oEntityHealed, _fValue);
    }

    public void takeEffect(GameEntity _oEntityModified, ImpassEffect _oModifier)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeEffect(_oEntityModified, _oModifier);
    }

    public void takeOnEventSkill(GameEntity _oEntityModified, ImpassOnEventSkill _oOnevent)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeOnEventSkill(_oEntityModified, _oOnevent);
    }

    public void takeStatus(GameEntity _oEntityStatused, ImpassStatus _oS)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeStatus(_oEntityStatused, _oS);
    }

    public void takeBlight(GameEntity _oEntity, float _fValue)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeBlight(_oEntity, _fValue);
    }

    public void takeGrab(GameEntity _oEntityGrabbed)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].takeGrab(_oEntityGrabbed);
    }

    /// <summary>
    /// Extra score goes to the innermost calculation without the team, concealment or XP checks the
    /// other events pass through.
    /// </summary>
    public void addExtraScore(float _fValue)
    {
        if (m_aoCurrentCalculations.Count == 0) { return; }

        m_aoCurrentCalculations[m_aoCurrentCalculations.Count - 1].addExtraScore(_fValue);
    }


    /// <summary>
    /// Node of the target tree built during scoring: one node per candidate entity or position at
    /// one StepTarget level, with m_aoAIScores holding the candidates for the next StepTarget
    /// reached from this choice. Nodes at the last StepTarget level are leaves.
    /// </summary>
    public class AIScores
    {
        /// <summary>
        /// For positions generated around an opponent, holds that opponent's InstanceID so the
        /// per-opponent thinning can group them; empty for other points and unset for entity nodes.
        /// </summary>
        public string ID;
        /// <summary>
        /// Raised by the skill's base score on entity leaf nodes, so allScore includes it.
        /// </summary>
        public float m_fBaseScore;
        /// <summary>
        /// Raw threat that setThreat turns into a draw weight; stays 0 for points not tied to an
        /// opponent.
        /// </summary>
        public float m_fThreat;
        public string m_sDebugStepTarget = "";
        public GameEntity m_oEntity;
        public Vector2 m_vPos;
        /// <summary>
        /// Opponent a generated position was placed around; null for points generated without an
        /// opponent link.
        /// </summary>
        public GameEntity m_oEntityPos;
        public List<Score> m_aoScores = new List<Score>();
        /// <summary>
        /// Children for the next StepTarget level, paired with the draw chances setType uses.
        /// </summary>
        public List<ProbabilityPair<AIScores>> m_aoAIScores = new List<ProbabilityPair<AIScores>>();
        /// <summary>
        /// Sum of this node's own event scores plus its base score, without any children; branch
        /// totals are built by adding these along a path, e.g. 4 + 6 = 10 for a parent scoring 4
        /// and a child scoring 6.
        /// </summary>
        public float allScore()
        {
            return m_aoScores.Sum(score => score.m_fScore) + m_fBaseScore;
        }
    }

    /// <summary>
    /// One scoring run for a single entity. The public entry points follow the same pattern: push
    /// onto the manager's stack, mark the skill as AI, test availability, build the target tree,
    /// pop. The take* methods record scores only while a calculation is running, and
    /// m_oScoresContainer is shared by every getScores call, so results are copied out right after
    /// each step simulation.
    /// </summary>
    public class AICalculation
    {
        /// <summary>
        /// Skill chosen by calculateBestSkill; null until then, and still null when no execution
        /// was found.
        /// </summary>
        public Skill m_oBestSkill = null;

        /// <summary>
        /// Executions that produced a scoring target tree, one per skill; the capacity of 5 only
        /// presizes the list.
        /// </summary>
        private List<SkillExecution> m_aoBestExecutions = new List<SkillExecution>(5);
        [NonSerialized] public GameEntity m_oAIMainEntity = null;
        private Skill m_oAIMainSkill;
        /// <summary>
        /// Working copy of the entity's smartness, reloaded from m_iSmartness by resetSmartness
        /// after each candidate.
        /// </summary>
        [NonSerialized] public int m_iAIMainEntitySmartness;
        /// <summary>
        /// Tracks whether the entity's usable skills are melee (pathfinding), ranged or mixed; see
        /// setCombatStyle for the transitions.
        /// </summary>
        [NonSerialized] public eCombatStyle m_oEntityStyle;
        /// <summary>
        /// True when no alive non-collider target is reachable by the entity's pathfinding;
        /// takeDamage then also scores damage against ELSE-team entities.
        /// </summary>
        private bool m_bFocusColliderIfAnyElseAvailable;

        /// <summary>
        /// Snapshot of every entity's position taken at the start of each tree level and written
        /// back as preview positions after each candidate, so one simulated candidate cannot move
        /// entities for the next.
        /// </summary>
        private Dictionary<GameEntity, Vector2> m_aoGameEntitiesPositionsTemp = new Dictionary<GameEntity, Vector2>();
        /// <summary>
        /// Single shared sink for Score entries; getScores clears it before each simulated step and
        /// copies its contents afterwards.
        /// </summary>
        private SkillExecution m_oScoresContainer = new SkillExecution();

        /// <summary>
        /// Leaves m_oAIMainEntity null; setEntity must be called before any calculation because
        /// resetSmartness and every entry point read the entity.
        /// </summary>
        public AICalculation() { }

        public AICalculation(GameEntity _oGameEntity)
        {
            setEntity(_oGameEntity);
        }

        /// <summary>
        /// Assigns the entity and loads its smartness counter from it.
        /// </summary>
        public void setEntity(GameEntity oAI)
        {
            m_oAIMainEntity = oAI;
            resetSmartness();
        }
        public void resetSmartness()
        {
            m_iAIMainEntitySmartness = m_oAIMainEntity.m_oCombat.m_iSmartness;
        }


        /// <summary>
        /// Filters the entity's skills down to usable interruption skills. The skills are copied
        /// into a new list first, so RemoveAt changes only this local list.
        /// </summary>
        public List<Skill> getInterruptionSkills()
        {

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(this);

            List<Skill> aoSkill = new List<Skill>();
            aoSkill.AddRange(m_oAIMainEntity.m_oSkills.getSkills(false));

            // Walks with an index and steps back after RemoveAt so the element that slides into
            // slot i is not skipped.
            for (int i = 0; i < aoSkill.Count; i++)
            {
                bool addRemoveSkill = true;
                // The probability roll runs only for interruption skills because &&
                // short-circuits, so ordinary skills consume no random draw.
                if (aoSkill[i].m_bInterruptionSkill
                    && canInterruptionSkillBeAdded(aoSkill[i].m_fInterruptionSkillProbability))
                {
                    aoSkill[i].setIsAI(true);
                    aoSkill[i].calculateIfAvailable(-1, true);
                    // getPossibleTargetsOfSkill also simulates the skill, so a skill survives only
                    // if it has a complete scoring target set, not merely when it is available.
                    if (aoSkill[i].m_bAvailable && getPossibleTargetsOfSkill(aoSkill[i]) != null)
                    {
                        addRemoveSkill = false;
                    }
                }

                if (addRemoveSkill)
                {
                    aoSkill.RemoveAt(i);
                    i--;
                }
            }

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(this);

            return aoSkill;


            // Enemies flagged to always interrupt on the first turn pass in round 0 without a
            // roll; otherwise the skill passes when its probability is at least the random value,
            // so larger probabilities pass more often.
            bool canInterruptionSkillBeAdded(float _fProb)
            {
                if (m_oAIMainEntity.m_oEnemy?.m_bAlwaysGetInterruptionOnFirstTurn == true
                    && StateMachineSingleton<CombatManager>.Instance.m_iCurrentRound == 0)
                {
                    return true;
                }

                return _fProb >= RandomUtils.value("NODE", "[AIManager] interruption skill check");
            }
        }

        /// <summary>
        /// Fills m_aoBestExecutions with one execution per scoring skill and then picks
        /// m_oBestSkill. The entity's preview position is moved to _vMovedPosition first so every
        /// simulation uses it as the origin; it is not restored here.
        /// </summary>
        public void calculateBestSkill(Vector2 _vMovedPosition, in int _APsLeft, bool _bJustRangedSkills)
        {
            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(this);

            m_oAIMainEntity.setPreviewPosition(_vMovedPosition);

            if (m_oAIMainEntity.m_oCombat.m_oAICalculationType == eAICalculationType.Default)
            {
                List<Skill> aoActiveSkills = m_oAIMainEntity.m_oSkills.getSkills(false);

                for (int i = 0; i < aoActiveSkills.Count; i++)
                {
                    // With _bJustRangedSkills, skills that use pathfinding are skipped entirely,
                    // including for the combat style.
                    if (!_bJustRangedSkills || !aoActiveSkills[i].hasPathfinding())
                    {
                        aoActiveSkills[i].setIsAI(true);
                        aoActiveSkills[i].calculateIfAvailable(_APsLeft, true);

                        // Interruption skills are never chosen as a regular action, even when
                        // available.
                        if (!aoActiveSkills[i].m_bInterruptionSkill && aoActiveSkills[i].m_bAvailable)
                        {
                            setCombatStyle(aoActiveSkills[i]);

                            SkillExecution oComboExecution = getPossibleTargetsOfSkill(aoActiveSkills[i]);
                            if (oComboExecution != null)
                            {
                                m_aoBestExecutions.Add(oComboExecution);
                            }
                        }
                    }
                }

                // Optional pruning of executions that leave no room for a second skill in the
                // remaining action points; see checkExecutionsForSmartsAI.
                if (m_oAIMainEntity.m_oCombat.m_bAICheckAvailableSkillsFirst)
                {
                    checkExecutionsForSmartsAI();
                }

                // When the available skills left the style NEUTRAL (none available, or a mix),
                // every active skill, available or not, is fed through setCombatStyle again.
                if (m_oEntityStyle == eCombatStyle.NEUTRAL)
                {
                    for (int i = 0; i < aoActiveSkills.Count; i++)
                    {
                        setCombatStyle(aoActiveSkills[i]);
                    }
                }
            }
            else
            {
                // Custom calculation types bypass the skill scan and use the entity's configured
                // presets; the style is then fixed to CUSTOM.
                calculateCustomSkill(_APsLeft);
                m_oEntityStyle = eCombatStyle.CUSTOM;
            }


            // The calculation leaves the stack before the choice below, which needs only the
            // stored executions and no further simulation.
            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(this);

            if (!Utils.isNullOrEmpty(m_aoBestExecutions))
            {
                Skill currentChosenSkill = null;

                // Smart AI takes the first execution after sorting, so the ordering defined by
                // SkillExecution decides; other entities draw by the entity's skill weights when
                // it has any, or uniformly.
                if (m_oAIMainEntity.m_oCombat.m_bSmartAI)
                {
                    m_aoBestExecutions.Sort();

                    currentChosenSkill = m_aoBestExecutions[0].m_oSkill;
                    Deb.log("Skill Chosen by smart: " + GameUtils.getSkillName(currentChosenSkill));
                }
                else
                {
                    if (m_oAIMainEntity.m_oSkills.hasWeightedSkills())
                    {
                        List<ProbabilityPair<Skill>> skillProbs = new List<ProbabilityPair<Skill>>();
                        for (int i = 0; i < m_aoBestExecutions.Count; i++)
                        {
                            ProbabilityPair<Skill> oSkillProbs = new ProbabilityPair<Skill>(m_aoBestExecutions[i].m_oSkill, m_oAIMainEntity.m_oSkills.getWeight(m_aoBestExecutions[i].m_oSkill));

                            skillProbs.Add(oSkillProbs);
                            Deb.log("Skill Weight: " + oSkillProbs.p.m_fWeight);
                        }

                        ProbabilityUtils.normalizeProbabilities(skillProbs);

                        currentChosenSkill = skillProbs.getRandom("NODE", "[AIManager] Select skill by weights");

                        Deb.log("Skill Chosen by prob: " + GameUtils.getSkillName(currentChosenSkill));
                    }
                    else
                    {
                        currentChosenSkill = m_aoBestExecutions.getRandomElement("NODE", "[AIManager] Select skill by best execution").m_oSkill;
                        Deb.log("Skill Chosen by rndm: " + GameUtils.getSkillName(currentChosenSkill));
                    }
                }

                m_oBestSkill = currentChosenSkill;
            }
        }

        /// <summary>
        /// Works through the entity's custom presets in order and stops at the first preset that
        /// yields at least one scoring execution. A preset is skipped once its m_iTimesUsedThisTurn
        /// reaches m_iTimesToRepeat; inside it, a skill entry with m_iTimesToRepeat of -1 or less
        /// has no limit. The usage counters are only read here.
        /// </summary>
        private void calculateCustomSkill(int _APsLeft)
        {

            // The calculation is already on the stack from calculateBestSkill; List.Remove at the
            // end removes one of the two identical entries, leaving the other for the caller to
            // remove.
            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(this);
            // For each entity config
            foreach (AICustomCalculation customCalculation in m_oAIMainEntity.m_oCombat.m_aoAICustomCalculations)
            {
                // Check if the preset has already occured x amount of times
                if (customCalculation.m_iTimesUsedThisTurn < customCalculation.m_iTimesToRepeat)
                {
                    // For each skill in that preset
                    foreach (AICustomCalculationSkill customCalculationSkill in customCalculation.m_aoSkillsToDo)
                    {
                        if (customCalculationSkill != null)
                        {
                            // Check if the skill has already occured x amount of times
                            if (customCalculationSkill.m_iTimesToRepeat <= -1 || customCalculationSkill.m_iTimesUsedThisTurn < customCalculationSkill.m_iTimesToRepeat)
                            {
                                Skill oActiveSkill = customCalculationSkill.m_oSkill;

                                oActiveSkill.setIsAI(true);
                                oActiveSkill.calculateIfAvailable(_APsLeft, true);

                                if (oActiveSkill.m_bAvailable)
                                {
                                    SkillExecution oComboExecution = getPossibleTargetsOfSkill(oActiveSkill);
                                    if (oComboExecution != null)
                                    {
                                        m_aoBestExecutions.Add(oComboExecution);
                                    }
                                }
                            }
                        }
                    }
                    // Executions accumulate across presets, so this check breaks as soon as any
                    // preset so far has produced one and later presets are not evaluated.
                    if (!Utils.isNullOrEmpty(m_aoBestExecutions))
                    {
                        break;
                    }
                }
            }

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(this);
        }

        /// <summary>
        /// Scores a single skill with the given action points and returns its execution, or null.
        /// setCombatStyle still updates m_oEntityStyle for this calculation.
        /// </summary>
        public SkillExecution calculateSkill(Skill _oSkill, in int _APsLeft)
        {
            SkillExecution oSkillChosen = null;

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(this);

            _oSkill.setIsAI(true);
            _oSkill.calculateIfAvailable(_APsLeft, true);

            if (!_oSkill.m_bInterruptionSkill && _oSkill.m_bAvailable)
            {
                setCombatStyle(_oSkill);

                oSkillChosen = getPossibleTargetsOfSkill(_oSkill);
            }

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(this);

            return oSkillChosen;
        }

        /// <summary>
        /// Tests whether the skill could find targets with the entity previewed at _vMovedPosition.
        /// The skill's individual targets are saved first and written back if the test fails, since
        /// building the target tree overwrites and clears them; on success they are not restored.
        /// </summary>
        public bool isSkillAvailableInPosition(Skill _oSkill, in int _APsLeft, Vector2 _vMovedPosition)
        {
            if (_oSkill.m_iActionPoints > _APsLeft) { return false; }

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(this);

            m_oAIMainEntity.setPreviewPosition(_vMovedPosition);

            List<Target> aoTargets = _oSkill.getIndividualTargets();

            _oSkill.setIsAI(true);
            // This overload is called without the action point budget; the budget was already
            // checked at the top.
            _oSkill.calculateIfAvailable(true);
            bool result = false;
            if (_oSkill.m_bAvailable)
            {
                result = getPossibleTargetsOfSkill(_oSkill) != null;
            }

            if (!result)
            {
                _oSkill.resetIndividualTargets();
                for (int j = 0; j < aoTargets.Count; j++)
                {
                    _oSkill.setIndividualTarget(aoTargets[j], j);
                }
            }

            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(this);

            return result;
        }

        /// <summary>
        /// Marks the skill as AI and checks only for a complete scoring target tree, without
        /// availability or action point checks.
        /// </summary>
        public bool getRepeatableSkillCalculation(Skill _oSkill)
        {
            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Add(this);
            _oSkill.setIsAI(true);
            bool result = getPossibleTargetsOfSkill(_oSkill) != null;
            SceneSingleton<AIManager>.Instance.m_aoCurrentCalculations.Remove(this);

            return result;
        }

        /// <summary>
        /// Combines skills into a style: a pathfinding skill turns NEUTRAL or MELEE into MELEE and
        /// any other style into NEUTRAL; a skill without pathfinding turns NEUTRAL into RANGED and
        /// leaves other styles alone. Order matters: ranged then melee ends NEUTRAL, melee then
        /// ranged ends MELEE.
        /// </summary>
        private void setCombatStyle(Skill _oSkill)
        {
            if (_oSkill.hasPathfinding())
            {
                if (m_oEntityStyle == eCombatStyle.NEUTRAL || m_oEntityStyle == eCombatStyle.MELEE)
                {
                    m_oEntityStyle = eCombatStyle.MELEE;
                }
                else
                {
                    m_oEntityStyle = eCombatStyle.NEUTRAL;
                }
            }
            else
            {
                if (m_oEntityStyle == eCombatStyle.NEUTRAL && m_oEntityStyle != eCombatStyle.MELEE)
                {
                    m_oEntityStyle = eCombatStyle.RANGED;
                }
            }
        }

        /// <summary>
        /// Builds the target tree for one skill and, when a complete scoring branch exists, picks
        /// concrete targets and returns an execution whose m_fLastScore accumulates the chosen
        /// nodes' scores; otherwise returns null. The entity's active skill is swapped to this
        /// skill for the simulation, and on both exits it is restored and the skill's steps and
        /// dictionaries are cancelled and cleared.
        /// </summary>
        private SkillExecution getPossibleTargetsOfSkill(Skill _oSkill)
        {
            Deb.log("Checking AI skill: " + GameUtils.getSkillName(_oSkill), eLogFlags.AI);
            m_oAIMainSkill = _oSkill;

            // get all stepTargets
            StepTarget[] aoSkillStepTargets = _oSkill.GetComponentsInChildren<StepTarget>();
            SkillExecution oSkillExecution = new SkillExecution();
            oSkillExecution.m_oSkill = _oSkill;
            m_oScoresContainer.m_oSkill = _oSkill;

            // save the skill in preview so this value is never compromised
            Skill oSkillPreview = m_oAIMainEntity.m_oSkills.m_oActiveSkill;
            m_oAIMainEntity.m_oSkills.m_oActiveSkill = _oSkill;

            // Best leaf total seen so far for smart-scored skills; the local functions below
            // capture and raise it, and globalMaximumPoints later uses it as the cut-off.
            float fMaxScore = 0f;

            // Starts true and turns false as soon as any alive non-collider target has a path from
            // the entity; an entity without pathfinding therefore keeps it true.
            m_bFocusColliderIfAnyElseAvailable = true;
            List<GameEntity> aoGameEntities = StateMachineSingleton<CombatManager>.Instance.getAllAliveTargets();
            for (int i = 0; i < aoGameEntities.Count; i++)
            {
                if (!aoGameEntities[i].isCollider() && m_oAIMainEntity.hasPathfinding() && m_oAIMainEntity.m_oPathfinding.hasPathTo(aoGameEntities[i]))
                {
                    m_bFocusColliderIfAnyElseAvailable = false;
                    break;
                }
            }

            List<ProbabilityPair<AIScores>> aoAIScores = new List<ProbabilityPair<AIScores>>();
            // Steps before the first StepTarget are set up and calculated once, so the
            // target-dependent steps start from their results; the loop stops at the first
            // StepTarget.
            for (int i = 0; i < _oSkill.m_aoAllSteps.Count; i++)
            {
                if (_oSkill.m_aoAllSteps[i] is StepTarget)
                {
                    break;
                }

                _oSkill.m_aoAllSteps[i].setup();
                _oSkill.m_aoAllSteps[i].calculateStep();
            }

            float fAccScore = 0f;
            // Recursive build starting at StepTarget 0 with an accumulated score of 0; it fills
            // aoAIScores with the first-level nodes.
            getPossibleTargetsOfSkill(0, aoAIScores, ref fAccScore);

            // A taunted entity keeps only branches that involve a taunting entity: an entity node
            // matches when it is in the linked list, a position node when any of its scores names
            // such an entity. A node survives when it or any descendant matches.
            if (m_oAIMainEntity.m_oModifiers?.isTaunted() == true)
            {
                Func<AIScores, bool> oCondition = scoreNode =>
                {
                    List<GameEntity> aoEntitiesTauntedFromAI = m_oAIMainEntity.m_oModifiers.getLinkedEntities(false, eStatus.Taunted);
                    if (scoreNode.m_oEntity != null)
                    {
                        return aoEntitiesTauntedFromAI.Contains(scoreNode.m_oEntity);
                    }
                    else
                    {
                        foreach (Score score in scoreNode.m_aoScores)
                        {
                            if (aoEntitiesTauntedFromAI.Contains(score.m_oEntity))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                };

                filterBranchesByCondition(aoAIScores, oCondition);
            }

            // A tree shallower than the number of StepTargets means some target could never be
            // chosen; e.g. with 2 StepTargets a tree only one level deep is rejected.
            if (Utils.isNullOrEmpty(aoAIScores) || !hasAllTargetsSelected(aoAIScores))
            {
                _oSkill.cancelStepsAndEvents();
                _oSkill.clearDictionaries(true);
                m_oAIMainEntity.m_oSkills.m_oActiveSkill = oSkillPreview;
                return null;
            }

            // Smart-scored skills keep only branches that reach fMaxScore, so the draw in setType
            // can pick only among best-scoring paths.
            if (_oSkill.m_bSmartScore)
            {
                getAndSetBestSkillPositions(aoAIScores);
            }

            // Draws the actual targets level by level, then runs all steps once with them before
            // the simulation is undone.
            setType(0, aoAIScores);
            _oSkill.calculateAllSteps();

            _oSkill.cancelStepsAndEvents();
            _oSkill.clearDictionaries(true);
            m_oAIMainEntity.m_oSkills.m_oActiveSkill = oSkillPreview;

            return oSkillExecution;


            // Trims the tree to branches whose path total reaches fMaxScore; an empty tree is left
            // as is.
            void getAndSetBestSkillPositions(in List<ProbabilityPair<AIScores>> _aoScores)
            {
                if (_aoScores.Count == 0)
                {
                    return;
                }
                // Searching in DFS
                globalMaximumPoints(_aoScores, 0f, fMaxScore);
            }

            // Compares the deepest branch with the number of StepTargets found on the skill.
            bool hasAllTargetsSelected(in List<ProbabilityPair<AIScores>> _aoAIScores)
            {
                int maxDepth = GetLongestBranch(_aoAIScores);

                return maxDepth >= aoSkillStepTargets.Length;
            }

            // Picks m_iTargetsNumber targets for the StepTarget at _iStepTarget from _aoScores,
            // then recurses into the chosen node's children, so later choices always continue the
            // branch picked here. Without smart score, draw chances are replaced by threat shares.
            // When the StepTarget cannot reuse targets the chosen node leaves the pool, and once
            // the pool is empty the remaining slots are left unset.
            void setType(in int _iStepTarget, in List<ProbabilityPair<AIScores>> _aoScores)
            {
                ProbabilityUtils.normalizeProbabilities(_aoScores);

                aoSkillStepTargets[_iStepTarget].setup();
                for (int iTargetTypeToSet = 0; iTargetTypeToSet < aoSkillStepTargets[_iStepTarget].m_iTargetsNumber; iTargetTypeToSet++)
                {
                    if (!Utils.isNullOrEmpty(_aoScores))
                    {
                        if (!m_oAIMainSkill.m_bSmartScore)
                        {
                            setThreat(_aoScores);
                        }

                        ProbabilityUtils.normalizeProbabilities(_aoScores);
                        AIScores chosen = ProbabilityUtils.getRandom(_aoScores, "NODE", "[AIManager] Select score");

                        // Free targets are placed at the node's stored position; other targets use
                        // the node's entity.
                        if (aoSkillStepTargets[_iStepTarget].m_oTarget.m_bFree)
                        {
                            aoSkillStepTargets[_iStepTarget].setIndividualTarget(chosen.m_vPos, iTargetTypeToSet);
                        }
                        else
                        {
                            aoSkillStepTargets[_iStepTarget].setIndividualTarget(chosen.m_oEntity, iTargetTypeToSet);
                        }

                        int iNextStepTargetIndex = _iStepTarget + 1;
                        bool bMustCheckNextStepTarget = aoSkillStepTargets.Length > iNextStepTargetIndex;
                        if (bMustCheckNextStepTarget)
                        {
                            setType(iNextStepTargetIndex, chosen.m_aoAIScores);
                        }

                        if (!aoSkillStepTargets[_iStepTarget].m_bCanSelectSameTargets)
                        {
                            ProbabilityUtils.Remove(_aoScores, chosen);
                        }

                        // Only the chosen node's own score is added here; the recursive call adds
                        // the scores of the nodes it picks below.
                        oSkillExecution.m_fLastScore += chosen.allScore();
                    }
                }
            }

            // Recursive worker that builds one tree level for StepTarget _iStepTarget and returns
            // whether any node was added. _fScoreAccumulated carries the path total from the
            // levels above; each candidate adds its own score and either recurses into the next
            // StepTarget, keeping the node only if a deeper branch scored, or at the last level
            // adds the skill's base score and keeps the node when the total is above 0.
            bool getPossibleTargetsOfSkill(int _iStepTarget, List<ProbabilityPair<AIScores>> _aoScores, ref float _fScoreAccumulated)
            {
                bool bHasScored = false;

                // Snapshot entity positions so every candidate at this level starts from the same
                // layout; they are restored after each candidate.
                recalculateOrSetPositions(true);

                // StepTargets are fetched again from the hierarchy by index, in the same order as
                // aoSkillStepTargets.
                StepTarget oStepTarget = m_oAIMainSkill.GetComponentsInChildren<StepTarget>()[_iStepTarget];

                oStepTarget.setup();
                Target oTarget = oStepTarget.getIndividualTarget();

                if (oTarget.m_bFree)
                {
                    List<Vector2> aoFreeTargets;

                    // Free targets get candidate points either around ranges or opponents with no
                    // opponent link and a threat of 0, or grouped per opponent, carrying that
                    // opponent's threat and InstanceID.
                    if (oStepTarget.m_bRandomPointsAroundRangesOrOpponents)
                    {
                        aoFreeTargets = GameUtils.getRandomPositionsFromFreePosition(oStepTarget, m_oAIMainEntity);
                        getBestScoreInPointList(aoFreeTargets, null, ref _fScoreAccumulated, 0f);
                    }
                    else
                    {
                        Dictionary<GameEntity, List<Vector2>> aoPositionsPerOpponent = GameUtils.getRandomPositionsFromOpponentsOf(m_oAIMainEntity, oTarget, m_oAIMainSkill);

                        foreach (var oPositionsPerOpponent in aoPositionsPerOpponent)
                        {
                            getBestScoreInPointList(oPositionsPerOpponent.Value, oPositionsPerOpponent.Key, ref _fScoreAccumulated, StateMachineSingleton<CombatManager>.Instance.getThreat(oPositionsPerOpponent.Key, m_oAIMainEntity), oPositionsPerOpponent.Key.InstanceID);
                        }

                        // Without smart score, scoring positions around the same opponent are
                        // thinned to one random survivor, so each opponent has at most one entry
                        // in the threat draw; e.g. three scoring points around one opponent become
                        // one.
                        if (!m_oAIMainSkill.m_bSmartScore)
                        {
                            List<AIScores> alreadyAddedScores = new List<AIScores>();
                            foreach (var posAndOppon in aoPositionsPerOpponent)
                            {
                                alreadyAddedScores.Clear();
                                for (int i = 0; i < _aoScores.Count; i++)
                                {
                                    if (posAndOppon.Key.InstanceID == _aoScores[i].value.ID)
                                    {
                                        alreadyAddedScores.Add(_aoScores[i].value);
                                    }
                                }

                                // The survivor is taken out of the removal list first, then every
                                // other node of this opponent is removed from _aoScores, stepping
                                // the index back after each removal.
                                if (alreadyAddedScores.Count > 1)
                                {
                                    alreadyAddedScores.Remove(alreadyAddedScores.getRandomElement("NODE", "[AIManager] Remove score"));

                                    for (int i = 0; i < _aoScores.Count; i++)
                                    {
                                        if (alreadyAddedScores.Count == 0)
                                        {
                                            break;
                                        }

                                        if (alreadyAddedScores.Contains(_aoScores[i].value))
                                        {
                                            alreadyAddedScores.Remove(_aoScores[i].value);
                                            ProbabilityUtils.Remove(_aoScores, _aoScores[i].value);
                                            i--;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Area and ordering helpers then reorder or drop nodes at this level according
                    // to the target's settings.
                    if (oTarget.m_oArea != null && oTarget.m_oArea.m_bSortByClosestPointsToOrigin)
                    {
                        GameUtils.removeFarthestScoresPositionsFrom(_aoScores, oTarget.m_oArea.m_oOrigin.getPosition());
                    }

                    if (oTarget.m_bFarthestFromOpponentsOrRandom)
                    {
                        GameUtils.sortPositionsToFarthestOpponent(_aoScores, m_oAIMainEntity, oTarget, m_oAIMainSkill);
                    }

                    if (oStepTarget.m_bJustGetCenteredPoints)
                    {
                        GameUtils.sortPositionsToCenteredToOriginWithEntityAngle(_aoScores, m_oAIMainEntity);
                    }
                }
                else
                {
                    // Entity targets are first narrowed by the skill's conditional filters, then
                    // each remaining entity is simulated as target slot 0.
                    GameUtils.applyConditionalFiltersToTargets(oTarget.m_aoTargetsAvailable, m_oAIMainEntity, oTarget, m_oAIMainSkill);

                    for (int j = 0; j < oTarget.m_aoTargetsAvailable.Count; j++)
                    {
                        GameEntity testedEntity = oTarget.m_aoTargetsAvailable[j];

                        AIScores score = new AIScores();
                        score.m_sDebugStepTarget = oStepTarget.name;
                        checkScoreEntity(score, oStepTarget, testedEntity, oSkillExecution);

                        // Path total for this candidate, e.g. 3 from the levels above plus 5 here
                        // gives 8.
                        float fAccScore = score.allScore() + _fScoreAccumulated;

                        int iNextStepTargetIndex = _iStepTarget + 1; ;
                        bool bMustCheckNextStepTarget = m_oAIMainSkill.GetComponentsInChildren<StepTarget>().Length > iNextStepTargetIndex;

                        // recursion
                        if (bMustCheckNextStepTarget)
                        {
                            // The node enters this level only when a deeper branch scored, so
                            // every kept node leads to a complete path.
                            bool bBranchScored = getPossibleTargetsOfSkill(iNextStepTargetIndex, score.m_aoAIScores, ref fAccScore);
                            bHasScored |= bBranchScored;

                            if (bBranchScored)
                            {
                                ProbabilityUtils.Add(_aoScores, score);
                            }

                            // Recalculates this StepTarget's steps after the deeper level changed
                            // them, before the next candidate is tried.
                            m_oAIMainSkill.calculateCurrentSteps(oStepTarget);
                        }
                        else
                        {
                            // At the last StepTarget the skill's base score joins the path total
                            // and is also stored on the node, so allScore reflects it in setType
                            // and in the smart pruning.
                            fAccScore += m_oAIMainSkill.m_fBaseScore;
                            score.m_fBaseScore += m_oAIMainSkill.m_fBaseScore;

                            // Paths totalling 0 or less are discarded.
                            if (fAccScore > 0f)
                            {
                                // Smart score keeps only leaves equal to the best total seen so
                                // far, and a new best clears this level's list; e.g. leaves
                                // scoring 5, 8, 8 in turn leave the two 8 nodes. Lists built under
                                // other parents are not cleared here, which globalMaximumPoints
                                // later handles.
                                if (m_oAIMainSkill.m_bSmartScore)
                                {
                                    if (fMaxScore < fAccScore)
                                    {
                                        _aoScores.Clear();
                                        fMaxScore = fAccScore;
                                    }

                                    if (fAccScore >= fMaxScore)
                                    {
                                        ProbabilityUtils.Add(_aoScores, score);
                                        bHasScored = true;
                                    }
                                }
                                else
                                {
                                    ProbabilityUtils.Add(_aoScores, score);
                                    bHasScored = true;
                                }
                            }
                        }

                        // Undo the candidate's preview, reload smartness and restore positions,
                        // whether or not it scored.
                        m_oAIMainSkill.resetPreviewForAI();
                        resetSmartness();
                        recalculateOrSetPositions(false);
                    }

                    if (oTarget.m_oArea != null && oTarget.m_oArea.m_bSortByClosestPointsToOrigin)
                    {
                        GameUtils.removeFarthestScoresPositionsFrom(_aoScores, oTarget.m_oArea.m_oOrigin.getPosition());
                    }

                    if (oTarget.m_bFarthestFromOpponentsOrRandom)
                    {
                        GameUtils.sortPositionsToFarthestOpponent(_aoScores, m_oAIMainEntity, oTarget, m_oAIMainSkill);
                    }
                }

                // reset individual targets
                for (int j = 0; j < oStepTarget.m_aoIndividualTargets.Length; j++)
                {
                    // Clears the targets this level set from the skill's dictionary, recalculates
                    // its steps and cleans the AI step data, so the caller's level continues from
                    // a clean state.
                    m_oAIMainSkill.removeTargetFromDic(oStepTarget.m_aoIndividualTargets[j]);
                }
                m_oAIMainSkill.calculateCurrentSteps(oStepTarget);

                m_oAIMainSkill.cleanAISteps();

                StateMachineSingleton<CombatManager>.Instance.cleanAISkillSteps();

                return bHasScored;

                // Scores each candidate point for the current StepTarget with the same recursion
                // and keep rules as the entity loop, except that the skill's base score is added
                // to the path total only, not to the node. Points rejected by checkScorePosition
                // add nothing but still have their preview undone.
                void getBestScoreInPointList(List<Vector2> aoPoints, GameEntity _oPositionsFrom, ref float _fScoreAccumulated, float _fThreat, string _sID = "")
                {
                    for (int i = 0; i < aoPoints.Count; i++)
                    {
                        Vector2 vPos = aoPoints[i];
                        SceneSingleton<Deb>.Instance.drawCircle(vPos, .55f, 30, Color.blue);

                        AIScores score = new AIScores();
                        score.m_sDebugStepTarget = oStepTarget.name;
                        score.m_fThreat = _fThreat;
                        score.ID = _sID;
                        if (checkScorePosition(score, oStepTarget, vPos, _oPositionsFrom, oSkillExecution))
                        {
                            float fAccScore = score.allScore() + _fScoreAccumulated;

                            int iNextStepTargetIndex = _iStepTarget + 1; ;
                            bool bMustCheckNextStepTarget = aoSkillStepTargets.Length > iNextStepTargetIndex;

                            // recursion
                            if (bMustCheckNextStepTarget)
                            {
                                bool bBranchScored = getPossibleTargetsOfSkill(iNextStepTargetIndex, score.m_aoAIScores, ref fAccScore);
                                bHasScored |= bBranchScored;
                                if (bBranchScored)
                                {
                                    ProbabilityUtils.Add(_aoScores, score);
                                }
                                m_oAIMainSkill.calculateCurrentSteps(oStepTarget);
                            }
                            else
                            {
                                fAccScore += m_oAIMainSkill.m_fBaseScore;

                                if (fAccScore > 0f)
                                {
                                    if (m_oAIMainSkill.m_bSmartScore)
                                    {
                                        if (fMaxScore < fAccScore)
                                        {
                                            _aoScores.Clear();
                                            fMaxScore = fAccScore;
                                        }

                                        if (fAccScore >= fMaxScore)
                                        {
                                            ProbabilityUtils.Add(_aoScores, score);
                                            bHasScored = true;
                                        }
                                    }
                                    else
                                    {
                                        ProbabilityUtils.Add(_aoScores, score);
                                        bHasScored = true;
                                    }
                                }
                            }
                        }

                        m_oAIMainSkill.resetPreviewForAI();
                        resetSmartness();
                        recalculateOrSetPositions(false);
                    }
                }
            }
        }

        /// <summary>
        /// Drops executions that leave no room for any other execution in the remaining action
        /// points; an end action costing exactly the AP left is exempt. A swift skill counts as 0
        /// while swift points remain and an end action as 99, meaning all AP. An execution is kept
        /// when some other one still fits: with 4 AP, costs 1 and 2 keep both (4-1-2 = 1), while
        /// costs 2 and 3 drop the first (4-2-3 = -1). The last remaining execution is never
        /// dropped.
        /// </summary>
        private void checkExecutionsForSmartsAI()
        {

            int iActionPointsLeft = m_oAIMainEntity.m_oCombat.getActionPointsLeft(false);

            for (int i = 0; i < m_aoBestExecutions.Count; i++)
            {
                if (!m_aoBestExecutions[i].m_oSkill.isEndAction() || iActionPointsLeft != m_aoBestExecutions[i].m_oSkill.m_iActionPoints)
                {
                    int iApUsed = 0;
                    if (m_aoBestExecutions[i].m_oSkill.isSwift() && m_oAIMainEntity.m_oCombat.getSwiftActionPointsLeft() > 0)
                    {
                        iApUsed = 0;
                    }
                    else if (m_aoBestExecutions[i].m_oSkill.isEndAction())
                    {
                        iApUsed = 99; // simulate all ap
                    }
                    else
                    {
                        iApUsed = m_aoBestExecutions[i].m_oSkill.m_iActionPoints;
                    }

                    // True when another execution still fits after this one, which keeps execution
                    // i.
                    bool bCanDiscard = false;
                    for (int j = 0; j < m_aoBestExecutions.Count; j++)
                    {
                        int iOtherApUsed = 0;
                        if (m_aoBestExecutions[j].m_oSkill.isEndAction())
                        {
                            iOtherApUsed = 99;
                        }
                        else
                        {
                            iOtherApUsed = m_aoBestExecutions[j].m_oSkill.m_iActionPoints;
                        }

                        if (i != j && iActionPointsLeft - iApUsed - iOtherApUsed >= 0)
                        {
                            bCanDiscard = true;
                            break;
                        }
                    }

                    if (!bCanDiscard && m_aoBestExecutions.Count > 1)
                    {
                        m_aoBestExecutions.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// With true, clears the snapshot and records every entity's position from
        /// getPosition(false); with false, writes the snapshot back as preview positions.
        /// </summary>
        private void recalculateOrSetPositions(in bool _bResetOrSet)
        {
            if (_bResetOrSet)
            {
                m_aoGameEntitiesPositionsTemp.Clear();
                List<GameEntity> aoGameEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities();
                for (int i = 0; i < aoGameEntities.Count; i++)
                {
                    m_aoGameEntitiesPositionsTemp[aoGameEntities[i]] = aoGameEntities[i].getPosition(false);
                }
            }
            else
            {
                foreach (KeyValuePair<GameEntity, Vector2> kvp in m_aoGameEntitiesPositionsTemp)
                {
                    kvp.Key.setPreviewPosition(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Does nothing on a null or empty list; otherwise prunes the tree in place.
        /// </summary>
        private void filterBranchesByCondition(in List<ProbabilityPair<AIScores>> _aoAIScores, in Func<AIScores, bool> oCondition)
        {
            if (_aoAIScores == null || _aoAIScores.Count == 0) { return; }

            pruneNodesWhere(_aoAIScores, oCondition);
        }

        /// <summary>
        /// Post-order pruning: children are pruned first, and a node is removed only when neither
        /// it nor any remaining child satisfies the condition. Iterates backwards so RemoveAt does
        /// not shift unvisited entries, and returns whether the list still has entries, which tells
        /// the parent a matching descendant exists.
        /// </summary>
        private bool pruneNodesWhere(in List<ProbabilityPair<AIScores>> _aoAIScores, in Func<AIScores, bool> oCondition)
        {
            for (int i = _aoAIScores.Count - 1; i >= 0; i--)
            {
                AIScores oScoreNode = _aoAIScores[i].value;

                bool hasChildThatSatisfiesCondition = pruneNodesWhere(oScoreNode.m_aoAIScores, oCondition);

                if (!oCondition(oScoreNode) && !hasChildThatSatisfiesCondition)
                {
                    _aoAIScores.RemoveAt(i);
                }
            }

            return _aoAIScores.Count > 0;
        }

        /// <summary>
        /// Replaces draw chances with threat shares: negative threats count as 0 and each chance is
        /// threat over total, e.g. threats 3, 1 and -2 give 0.75, 0.25 and 0. If every threat is 0
        /// or less the chances are equal, e.g. 0.25 each for four nodes.
        /// </summary>
        private void setThreat(in List<ProbabilityPair<AIScores>> oAIScores)
        {
            float fTotalThreat = 0f;
            for (int i = 0; i < oAIScores.Count; i++)
            {
                GameEntity oAimingEntity = oAIScores[i].value.m_oEntity;
                oAIScores[i].p.m_fProbability = Mathf.Max(0f, oAIScores[i].value.m_fThreat);
                if (oAimingEntity != null)
                    Deb.log((i + 1) + " (" + oAimingEntity.m_sClassKey + ") - Threat: " + oAIScores[i].p.m_fProbability, eLogFlags.AI);
                fTotalThreat += oAIScores[i].p.m_fProbability;
            }
            for (int i = 0; i < oAIScores.Count; i++)
            {
                oAIScores[i].p.m_fProbability = fTotalThreat > 0f ? oAIScores[i].p.m_fProbability / fTotalThreat : 1f / oAIScores.Count;
                Deb.log((i + 1) + " - Prob: " + oAIScores[i].p.m_fProbability, eLogFlags.AI);
            }
        }

        /// <summary>
        /// Simulates the entity as target slot 0 and stores the resulting scores; threat is
        /// recorded only for non-free targets.
        /// </summary>
        private void checkScoreEntity(AIScores oAIScore, StepTarget _oStepTarget, GameEntity _oEntity, SkillExecution _oSkillExecution)
        {
            _oStepTarget.setIndividualTarget(_oEntity, 0);

            List<Score> aoScores = getScores(_oStepTarget, _oSkillExecution);
            oAIScore.m_aoScores = aoScores;

            if (!_oStepTarget.m_oTarget.m_bFree)
            {
                oAIScore.m_fThreat = StateMachineSingleton<CombatManager>.Instance.getThreat(_oEntity, m_oAIMainEntity);
            }

            oAIScore.m_oEntity = _oEntity;
        }

        /// <summary>
        /// Simulates a point as target slot 0 and accepts it only if Target.ForbiddenClick stays
        /// unset both after placing the target and after simulating; the flag is reset in every
        /// case so the next point starts clear. The stored position is the one the target reports
        /// after placement.
        /// </summary>
        private bool checkScorePosition(AIScores oAIScore, StepTarget _oStepTarget, Vector2 _vPos, GameEntity _oPositionFrom, SkillExecution _oSkillExecution)
        {
            bool bNotForbidden = false;

            _oStepTarget.setIndividualTarget(_vPos, 0, true);
            if (!Target.ForbiddenClick)
            {
                List<Score> oScore = getScores(_oStepTarget, _oSkillExecution);
                if (!Target.ForbiddenClick)
                {
                    oAIScore.m_aoScores = oScore;
                    oAIScore.m_vPos = _oStepTarget.m_aoIndividualTargets[0].getPosition();
                    oAIScore.m_oEntityPos = _oPositionFrom;

                    bNotForbidden = true;
                }
            }
            Target.resetForbid();

            return bNotForbidden;
        }

        /// <summary>
        /// Clears the shared container, runs the steps following this StepTarget, and returns a
        /// copy of what the take* methods recorded meanwhile, so the next call's reset does not
        /// touch it.
        /// </summary>
        private List<Score> getScores(StepTarget _oStepTarget, SkillExecution _oSkillExecution)
        {
            m_oScoresContainer.reset();

            _oStepTarget.calculateNextSteps();

            return new List<Score>(m_oScoresContainer.m_oScores);
        }

        /// <summary>
        /// Events are ignored outside a running calculation, without a main entity, for concealed
        /// entities, and for friends whose m_iXPGiven is below the skill's
        /// m_iAvoidAllyXPEqualOrLess.
        /// </summary>
        private bool cannotTakeScore(GameEntity _oEntity)
        {
            if (!AIManager.CALCULATING_SKILL || m_oAIMainEntity == null || _oEntity.isConcealed())
            {
                return true;
            }

            if (GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntity) == eTeam.FRIEND && _oEntity.m_oCombat.m_iXPGiven < m_oAIMainSkill.m_iAvoidAllyXPEqualOrLess)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Damage is capped by the target's m_fTentativeLife. A friend with life left costs the
        /// capped damage, multiplied by m_fSelfPreservationMultiplier when it is the entity itself;
        /// e.g. 15 damage against 10 life with a multiplier of 2 gives -20. Opponents, and
        /// ELSE-team entities only while m_bFocusColliderIfAnyElseAvailable is set, give
        /// +min(damage, life), e.g. +10. A Score of 0 is still added in the remaining cases.
        /// </summary>
        public void takeDamage(GameEntity _oAttacker, GameEntity _oDamagedEntity, Damage _oDamage)
        {
            if (cannotTakeScore(_oDamagedEntity)) { return; }

            eTeam oEntityTeam = GameUtils.getTeamTypeWith(m_oAIMainEntity, _oDamagedEntity);
            float fDamageValue = _oDamage.getValue();
            float fScore = 0f;

            float fAlreadyHitValue = _oDamagedEntity.m_oCombat.m_fTentativeLife;

            if (oEntityTeam == eTeam.FRIEND && fAlreadyHitValue > 0f)
            {
                if (_oDamagedEntity == m_oAIMainEntity)
                {
                    fScore -= Mathf.Clamp(fDamageValue, 0f, fAlreadyHitValue) * m_oAIMainEntity.m_oCombat.m_fSelfPreservationMultiplier;
                }
                else
                {
                    fScore -= Mathf.Clamp(fDamageValue, 0f, fAlreadyHitValue);
                }
            }
            else if (oEntityTeam != eTeam.ELSE || m_bFocusColliderIfAnyElseAvailable)
            {
                // if damage value is more than the life, don't add too much points
                if (fAlreadyHitValue > 0f)
                    fScore += Mathf.Min(fDamageValue, fAlreadyHitValue);
            }

            // Each event score is scaled by the affected entity's m_fScoreMultiplier before it is
            // stored.
            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oDamagedEntity.m_oCombat.m_fScoreMultiplier, _oDamagedEntity, ScoreType.Damage));
        }

        /// <summary>
        /// Healing a friend adds its value and healing an opponent subtracts it; other teams score
        /// 0.
        /// </summary>
        public void takeHeal(GameEntity _oEntityHealed, in float _fValue)
        {
            if (cannotTakeScore(_oEntityHealed)) { return; }

            eTeam oEntityTeam = GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntityHealed);
            float fScore = 0f;
            if (oEntityTeam == eTeam.FRIEND)
            {
                fScore += _fValue;
            }
            else if (oEntityTeam == eTeam.OPPONENT)
            {
                fScore -= _fValue;
            }

            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oEntityHealed.m_oCombat.m_fScoreMultiplier, _oEntityHealed, ScoreType.Heal));
        }

        /// <summary>
        /// On-event skills score the flat modifiers unit for any team, unless marked not to count.
        /// </summary>
        public void takeOnEventSkill(GameEntity _oEntityModified, ImpassOnEventSkill _oOnevent)
        {
            if (cannotTakeScore(_oEntityModified)) { return; }
            if (_oOnevent.m_bDontCountInAIScore) { return; }

            float fScore = SceneSingleton<AIManager>.Instance.m_fModifiersScore;
            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oEntityModified.m_oCombat.m_fScoreMultiplier, _oEntityModified, ScoreType.Modifiers));
        }

        /// <summary>
        /// A positive effect is worth +m_fModifiersScore on a friend and the same amount negative
        /// on an opponent; a negative effect is the reverse, and other teams score 0.
        /// </summary>
        public void takeEffect(GameEntity _oEntityModified, ImpassEffect _oModifier)
        {
            if (cannotTakeScore(_oEntityModified)) { return; }
            if (_oModifier.m_bDontCountInAIScore) { return; }

            eTeam oEntityTeam = GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntityModified);
            float fScore = 0f;
            if (oEntityTeam == eTeam.FRIEND)
            {
                if (_oModifier.isPositive(true))
                {
                    fScore += SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
                else
                {
                    fScore -= SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
            }
            else if (oEntityTeam == eTeam.OPPONENT)
            {
                if (_oModifier.isPositive(true))
                {
                    fScore -= SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
                else
                {
                    fScore += SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
            }

            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oEntityModified.m_oCombat.m_fScoreMultiplier, _oEntityModified, ScoreType.Modifiers));
        }

        /// <summary>
        /// Only statuses that have a score and are not excluded count; a negative status is
        /// -m_fModifiersScore on a friend and + on an opponent, a non-negative one the reverse.
        /// </summary>
        public void takeStatus(GameEntity _oEntityStatused, ImpassStatus _oS)
        {
            if (cannotTakeScore(_oEntityStatused)) { return; }
            if (!_oS.hasScore() || _oS.m_bDontCountInAIScore) { return; }

            eTeam oEntityTeam = GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntityStatused);
            float fScore = 0f;
            if (oEntityTeam == eTeam.FRIEND)
            {
                if (_oS.isNegative())
                {
                    fScore -= SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
                else
                {
                    fScore += SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
            }
            else if (oEntityTeam == eTeam.OPPONENT)
            {
                if (_oS.isNegative())
                {
                    fScore += SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
                else
                {
                    fScore -= SceneSingleton<AIManager>.Instance.m_fModifiersScore;
                }
            }

            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oEntityStatused.m_oCombat.m_fScoreMultiplier, _oEntityStatused, ScoreType.Modifiers));
        }

        /// <summary>
        /// Blight is scored opposite to healing: its value is subtracted for a friend and added for
        /// an opponent.
        /// </summary>
        public void takeBlight(GameEntity _oEntity, in float _fValue)
        {
            if (cannotTakeScore(_oEntity)) { return; }

            eTeam oEntityTeam = GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntity);
            float fScore = 0f;
            if (oEntityTeam == eTeam.FRIEND)
            {
                fScore -= _fValue;
            }
            else if (GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntity) == eTeam.OPPONENT)
            {
                fScore += _fValue;
            }

            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oEntity.m_oCombat.m_fScoreMultiplier, _oEntity, ScoreType.Corruption));
        }

        /// <summary>
        /// Grabbing an opponent earns the grab unit and grabbing a friend costs it; other teams
        /// score 0.
        /// </summary>
        public void takeGrab(GameEntity _oEntityGrabbed)
        {
            if (cannotTakeScore(_oEntityGrabbed)) { return; }

            eTeam oEntityTeam = GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntityGrabbed);
            float fScore = 0f;
            if (oEntityTeam == eTeam.FRIEND)
            {
                fScore -= SceneSingleton<AIManager>.Instance.m_fGrabbingSkillScore;
            }
            else if (GameUtils.getTeamTypeWith(m_oAIMainEntity, _oEntityGrabbed) == eTeam.OPPONENT)
            {
                fScore += SceneSingleton<AIManager>.Instance.m_fGrabbingSkillScore;
            }

            m_oScoresContainer.m_oScores.Add(new Score(fScore * _oEntityGrabbed.m_oCombat.m_fScoreMultiplier, _oEntityGrabbed, ScoreType.Grabbing));
        }

        /// <summary>
        /// Adds the value unscaled and attributed to the main entity, without the checks
        /// cannotTakeScore applies.
        /// </summary>
        public void addExtraScore(float _fValue)
        {
            m_oScoresContainer.m_oScores.Add(new Score(_fValue, m_oAIMainEntity, ScoreType.Extra));
        }

        /// <summary>
        /// Removes in place every node whose best path total through it stays below
        /// _fGlobalMaxScore, then recurses into survivors with their path totals. E.g. with a
        /// maximum of 12, a root scoring 5 with children scoring 7 and 3 is kept (5+7 = 12), its
        /// child 7 is kept and its child 3 (total 8) is removed. Backward iteration keeps RemoveAt
        /// from skipping entries.
        /// </summary>
        static private void globalMaximumPoints(in List<ProbabilityPair<AIScores>> _aoAIScores, in float _fAccumulatedScore, in float _fGlobalMaxScore)
        {
            for (int i = _aoAIScores.Count - 1; i >= 0; i--)
            {
                ProbabilityPair<AIScores> aiScore = _aoAIScores[i];

                float currentScore = _fAccumulatedScore + aiScore.value.allScore();
                float maxChildScore = getMaxChildScore(aiScore.value.m_aoAIScores, currentScore);

                bool hasNotChildren = aiScore.value.m_aoAIScores.Count == 0;
                if (maxChildScore < _fGlobalMaxScore ||
                    (hasNotChildren && currentScore < _fGlobalMaxScore))
                {
                    _aoAIScores.RemoveAt(i);
                }
                else
                {
                    globalMaximumPoints(aiScore.value.m_aoAIScores, currentScore, _fGlobalMaxScore);
                }
            }
        }

        // Recursive function to get the maximum score of all branches
        static private float getMaxChildScore(in List<ProbabilityPair<AIScores>> _aoAIScores, in float _fAccumulatedScore)
        {
            // Starts from the total reaching this node, so a leaf returns its own path total and
            // an empty list returns the accumulated value unchanged.
            float fMaxScore = _fAccumulatedScore;

            foreach (var aiScore in _aoAIScores)
            {
                float childMaxScore = getMaxChildScore(aiScore.value.m_aoAIScores, _fAccumulatedScore + aiScore.value.allScore());
                fMaxScore = Math.Max(fMaxScore, childMaxScore);
            }

            return fMaxScore;
        }

        /// <summary>
        /// Gets the longest branch of a given AIScores tree without using recursion.
        /// </summary>
        /// <param name="_aoAIScores">The root nodes of the tree.</param>
        /// <returns>The length of the longest branch.</returns>
        static private int GetLongestBranch(List<ProbabilityPair<AIScores>> _aoAIScores)
        {
            // Counts levels, not edges: one root with one child gives 2 and an empty list gives 0;
            // null node values are skipped.
            int maxDepth = 0;

            // Stack to simulate recursion, pairs each node with its depth
            Stack<(AIScores node, int depth)> stack = new Stack<(AIScores, int)>();

            // Push initial nodes onto the stack with depth 1 (root nodes are at depth 1)
            foreach (var aiScore in _aoAIScores)
            {
                if (aiScore.value != null)
                {
                    stack.Push((aiScore.value, 1));
                }
            }

            // Process nodes iteratively
            while (stack.Count > 0)
            {
                // Pop the current node and its depth from the stack
                var (currentNode, currentDepth) = stack.Pop();

                // Update the maximum depth encountered so far
                maxDepth = Math.Max(maxDepth, currentDepth);

                // Push child nodes onto the stack with incremented depth
                if (currentNode.m_aoAIScores != null && currentNode.m_aoAIScores != null && currentNode.m_aoAIScores.Count > 0)
                {
                    foreach (var childAIScore in currentNode.m_aoAIScores)
                    {
                        if (childAIScore.value != null)
                        {
                            stack.Push((childAIScore.value, currentDepth + 1));
                        }
                    }
                }
            }

            return maxDepth;
        }
    }
}
