/*
 * Runs a campfire event. Its chance is the sum of weighted conditions. Once the event is elected,
 * startEvent fetches the localized text and works out which adventurers fill its name tags. It
 * adds them as targets on a per-owner copy of the skill, then shows the resolved text with the
 * sprite in the combat UI. setSkillOwner builds that skill copy and binds every condition to the
 * owner; startEvent falls back to the first campfire member when no owner is set. startSkill later
 * activates the prepared skill.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CampfireEvent : MonoBehaviour
{
    /// <summary>
    /// Holds the entities that fill the tags found in one event's text. A field stays null when its
    /// tag is absent, so only tags present in the text are replaced or turned into skill targets.
    /// </summary>
    private readonly struct EventTargets
    {
        public readonly GameEntity m_oRandomAdventurer;
        public readonly GameEntity m_oTarget;
        public readonly GameEntity m_oTarget2;
        public readonly GameEntity m_oRandomAdventurerTarget;

        private const string m_ksRandomAdventurerTag = "<random_adventurer>";
        private const string m_ksTargetTag = "<target>";
        private const string m_ksTarget2Tag = "<target2>";
        private const string m_ksRandomAdventurerTargetTag = "<random_adventurer_target>";

        public EventTargets(GameEntity _oSkillOwner, string _sRawText)
        {
            // Both <random_adventurer> and <target> resolve to the skill owner itself, not to a
            // random pick.
            this.m_oRandomAdventurer = _sRawText.Contains(m_ksRandomAdventurerTag) ? _oSkillOwner : null;
            this.m_oTarget = _sRawText.Contains(m_ksTargetTag) ? _oSkillOwner : null;
            this.m_oTarget2 = null;
            this.m_oRandomAdventurerTarget = null;

            // Only one random pick is made: when the text has <target2>, the
            // <random_adventurer_target> field is left null even if that tag also appears.
            if (_sRawText.Contains(m_ksTarget2Tag))
            {
                // The pick is drawn from campfire members other than the owner.
                this.m_oTarget2 = RandomUtils.getRandomElement(EventTargets.getAdventurers(_oSkillOwner),
                                                               "NODE",
                                                               "[Campfire event] Get adventurer for <target2>");
            }
            else if (_sRawText.Contains(m_ksRandomAdventurerTargetTag))
            {
                this.m_oRandomAdventurerTarget = RandomUtils.getRandomElement(EventTargets.getAdventurers(_oSkillOwner),
                                                                              "NODE",
                                                                              "[Campfire event] Get adventurer for <random_adventurer_target>");
            }
        }

        #region Functions
        /// <summary>
        /// Returns null for null or empty text. Otherwise it replaces each resolved tag with that
        /// entity's name, e.g. "&lt;target&gt; stokes the fire" with an owner named A becomes "A
        /// stokes the fire", then lets I2 Localization apply its parameters to the result.
        /// </summary>
        public string getFinalText(string _sRawText)
        {
            string sText = null;
            if (Utils.isNullOrEmpty(_sRawText) == false)
            {
                sText = _sRawText;
                if (this.m_oRandomAdventurer != null)
                {
                    sText = sText.Replace(m_ksRandomAdventurerTag, this.m_oRandomAdventurer.getName());
                }

                if (this.m_oTarget != null)
                {
                    sText = sText.Replace(m_ksTargetTag, this.m_oTarget.getName());
                }

                if (this.m_oTarget2 != null)
                {
                    sText = sText.Replace(m_ksTarget2Tag, this.m_oTarget2.getName());
                }

                if (this.m_oRandomAdventurerTarget != null)
                {
                    sText = sText.Replace(m_ksRandomAdventurerTargetTag, this.m_oRandomAdventurerTarget.getName());
                }

                LocalizationManager.ApplyLocalizationParams(ref sText);
            }

            return sText;
        }

        /// <summary>
        /// Keeps campfire members that are neither crystals nor commanded and are not _oExcept; a
        /// null _oExcept leaves only the first two tests.
        /// </summary>
        private static List<GameEntity> getAdventurers(GameEntity _oExcept = null)
        {
            return GameUtils.mixWithLamba(SceneSingleton<Campfire>.Instance.m_aoMembers,
                                          (GameEntity m) => !m.isCrystal() && !m.isCommanded() && (_oExcept == null || m != _oExcept));
        }
        #endregion
    }

    public string m_sI2Key = null;
    public Skill m_oSkill = null;
    public Sprite m_oSprite = null;
    public float m_oChanceToHappen = 0f;
    /// <summary>
    /// Set by setSkillOwner; its skills build m_oInitializedSkill and its GameObject initializes
    /// the conditions.
    /// </summary>
    private GameEntity m_oSkillOwner = null;
    public bool m_bSelectRandomItem = false;
    public bool m_bOnlyEquipped = false;

    public List<CampfireEventCondition> m_aoConditions = null;

    /// <summary>
    /// Per-owner skill instance that setTargets fills and startSkill activates; it stays null when
    /// m_oSkill is null, so neither method touches a skill then.
    /// </summary>
    private Skill m_oInitializedSkill = null;
    /// <summary>
    /// Targets from the last startEvent. Before any startEvent this is the default value with every
    /// field null, so getFinalText replaces no tag.
    /// </summary>
    private EventTargets m_oCurrentEventTargets = default(EventTargets);

    #region Functions
    public bool isElected()
    {
        // Elected when the random draw is at most the summed probability; with no conditions the
        // probability is 1.
        return RandomUtils.value("NODE", "[CampfireEvent] Is choosen") <= this.getProbability();
    }

    public bool areConditionsMet()
    {
        // Conditions whose m_oCondition is null are skipped, so they never block the event; an
        // empty list counts as met.
        foreach (CampfireEventCondition oCampfireEventCondition in this.m_aoConditions)
        {
            if (oCampfireEventCondition.m_oCondition != null && oCampfireEventCondition.m_oCondition.isMet() == false)
            {
                return false;
            }
        }
        return true;
    }

    public float getProbability()
    {
        if (this.m_aoConditions.Count == 0)
        {
            return 1f;
        }

        // Chances add up, e.g. one met condition worth 0.1 per adventurer with three non-crystal
        // adventurers gives 0.3, plus the value of any other met condition.
        float fTotalChance = 0f;
        foreach (CampfireEventCondition oCampfireEventCondition in this.m_aoConditions)
        {
            if (oCampfireEventCondition.m_oCondition == null)
            {
                Deb.logError(this.name + " has conditions null");
            }
            fTotalChance += oCampfireEventCondition.getChance();
        }
        return fTotalChance;
    }

    public void setSkillOwner(GameEntity _oOwner)
    {
        this.m_oSkillOwner = _oOwner;

        // Without m_oSkill the event is text-only and no skill instance is kept.
        if (this.m_oSkill != null)
        {
            this.m_oInitializedSkill = _oOwner.m_oSkills.initializeSkill(this.m_oSkill, _oOwner, true);
        }

        foreach (CampfireEventCondition oCampfireEventCondition in this.m_aoConditions)
        {
            oCampfireEventCondition.m_oCondition.initialize(_oOwner.gameObject);
        }
    }

    public void startEvent()
    {
        // Equipment is selected before the text and targets are resolved.
        if (this.m_bSelectRandomItem)
        {
            GameCommon.CurrentRun.selectRandomEquipment(this.m_bOnlyEquipped);
        }

        if (this.m_oSkillOwner == null)
        {
            this.setSkillOwner(SceneSingleton<Campfire>.Instance.m_aoMembers[0]);
        }

        // The raw text is fetched once and used both to choose targets and to build the shown
        // text, so tag detection and replacement see the same string.
        string sText = this.getRawText();
        this.m_oCurrentEventTargets = new EventTargets(this.m_oSkillOwner, sText);
        this.setTargets(this.m_oCurrentEventTargets);
        SceneSingleton<CombatUI>.Instance.showCampfireEvent(this.getFinalText(sText), this.m_oSprite);
    }

    /// <summary>
    /// &lt;random_adventurer&gt; and &lt;target&gt; go into the skill's "self" slot, while
    /// &lt;target2&gt; and &lt;random_adventurer_target&gt; go into "t1"; entities whose tag was
    /// absent are not added.
    /// </summary>
    private void setTargets(in EventTargets _oEventTargets)
    {
        if (this.m_oSkillOwner == null)
        {
            this.setSkillOwner(SceneSingleton<Campfire>.Instance.m_aoMembers[0]);
        }

        GameEntity oRandomAdventurer = _oEventTargets.m_oRandomAdventurer;
        if (oRandomAdventurer != null && this.m_oInitializedSkill != null)
        {
            this.m_oInitializedSkill.addTarget("self", oRandomAdventurer);
        }

        GameEntity oTarget = _oEventTargets.m_oTarget;
        if (oTarget != null && this.m_oInitializedSkill != null)
        { 
            this.m_oInitializedSkill.addTarget("self", oTarget); 
        }

        GameEntity oTarget2 = _oEventTargets.m_oTarget2;
        if (oTarget2 != null && this.m_oInitializedSkill != null)
        {
            this.m_oInitializedSkill.addTarget("t1", oTarget2);
        }

        GameEntity oRandomAdventurerTarget = _oEventTargets.m_oRandomAdventurerTarget;
        if (oRandomAdventurerTarget != null && this.m_oInitializedSkill != null)
        {
            this.m_oInitializedSkill.addTarget("t1", oRandomAdventurerTarget);
        }
    }

    private string getRawText()
    {
        return Utils.getTranslation(this.m_sI2Key, "dark events");
    }

    private string getFinalText()
    {
        return this.getFinalText(this.getRawText());
    }

    private string getFinalText(string _sRawText)
    {
        return this.m_oCurrentEventTargets.getFinalText(_sRawText);
    }

    public Skill startSkill()
    {
        // Returns null without activating anything when the event has no skill.
        this.m_oInitializedSkill?.activate();
        return this.m_oInitializedSkill;
    }
    #endregion
}

[Serializable]
public class CampfireEventCondition
{
    [SerializeReference]
    public Condition m_oCondition = null;
    public float m_fAddedProbability = 0f;
    public bool m_bProbabilityPerAdventurer = false;

    /// <summary>
    /// A met condition adds m_fAddedProbability, multiplied by the non-crystal adventurer count
    /// when per-adventurer; an unmet one adds 0.
    /// </summary>
    public float getChance()
    {
        if (this.m_oCondition.isMet())
        {
            return this.m_fAddedProbability * (this.m_bProbabilityPerAdventurer ? SceneSingleton<GameCommon>.Instance.getAdventurersCountWithoutCrystal() : 1);
        }
        return 0f;
    }
}
