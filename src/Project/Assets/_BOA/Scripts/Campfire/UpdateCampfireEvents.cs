/*
 * Runs at most one campfire dark event per activation, picked from the party's risk, corruption,
 * illness and hunger, and then plays that event's skill. activate first rolls against the campfire
 * risk to decide whether anything happens. It then weights each event type whose stat is near the
 * highest stat, and the local checkEvents picks a type and an event whose chance lies in a window
 * just below that stat. startNextEvent shows the event and hides the party. update then runs a
 * fixed order: wait for the continue click, start the skill, update it until it ends, wait out the
 * feedback timer, and go to the next state.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------------
public class UpdateCampfireEvents : SequentialBehavior
{
	/// <summary>
	/// Seconds counted from the moment the event skill starts. If the skill ends sooner, update
	/// still waits for the rest of this time before moving on; if it ends later, update moves on at
	/// once.
	/// </summary>
	public float	m_fFeedbackTime		= 1.0f;
	/// <summary>
	/// Delay started in activate. If no event is chosen, update waits this long and then leaves the
	/// state.
	/// </summary>
	public float	m_fSkillStartDelay	= 0.5f;

	//--------------------------------------------------------------
	private List<CampfireEvent>	m_aoCampfireEvents		= new List<CampfireEvent>();
	/// <summary>
	/// update dispatches on this field and m_oCurrentSkill. The event is set while its panel waits
	/// for the continue click, the skill is set while it runs, and both are null while the timer
	/// decides what comes next.
	/// </summary>
	private CampfireEvent		m_oCurrentEvent			= null;
	private Skill				m_oCurrentSkill			= null;
	private Timer				m_oTimer				= null;
	/// <summary>
	/// Set by the continue click and consumed on the next update, which starts the skill and clears
	/// the event.
	/// </summary>
	private bool				m_bLaunchEventSkill		= false;

	//--------------------------------------------------------------
	protected override void	Start()
	{
		base.Start();
		m_oTimer = new Timer(eType.StopWhenPaused);
	}

	//--------------------------------------------------------------
	private List<GameEntity>	getAllEntities()
	{
		List<GameEntity> aoRes = new List<GameEntity>();

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			// Only living members that are neither followers nor crystals count, and every helper
			// below applies this same filter.
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false))
			{
				aoRes.Add(oEntity);
			}
		}

		return aoRes;
	}

	//--------------------------------------------------------------
	private float	getGreatestHunger()
	{
		// Starts at 0, so if no member qualifies, or none has positive hunger, the result is 0.
		float fRes = 0.0f;

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false) && oEntity.CurrentHungry > fRes)
			{
				fRes = oEntity.CurrentHungry;
			}
		}

		return fRes;
	}

	//--------------------------------------------------------------
	private List<GameEntity>	getGreatestHungerEntities(float _fValue)
	{
		List<GameEntity> aoRes = new List<GameEntity>();

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			// The test uses >= so that, given the value from getGreatestHunger, every member tied
			// at the top hunger is returned.
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false) && oEntity.CurrentHungry >= _fValue)
			{
				aoRes.Add(oEntity);
			}
		}

		return aoRes;
	}

	//--------------------------------------------------------------
	private float	getGreatestCorruption()
	{
		float fRes = 0.0f;

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false) && oEntity.m_oHero.m_fBlight > fRes)
			{
				fRes = oEntity.m_oHero.m_fBlight;
			}
		}

		// Blight is divided by 100 so it can be compared with the risk fraction; for example, a
		// top blight of 40 returns 0.4.
		return fRes / 100.0f;
	}

	//--------------------------------------------------------------
	private List<GameEntity>	getGreatestCorruptionEntities(float _fValue)
	{
		List<GameEntity> aoRes = new List<GameEntity>();

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false))
			{
				float fBlight = oEntity.m_oHero.m_fBlight / 100.0f;
				// The approximate test makes sure a member whose blight/100 produced the maximum
				// still matches it; for example, two members at blight 40 both pass for 0.4.
				if (Utils.approximately(fBlight, _fValue) || fBlight > _fValue)
				{
					aoRes.Add(oEntity);
				}
			}
		}

		return aoRes;
	}

	//--------------------------------------------------------------
	private float	getGreatestIllness()
	{
		float fRes = 0.0f;

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false) && oEntity.CurrentIllness > fRes)
			{
				fRes = oEntity.CurrentIllness;
			}
		}

		return fRes;
	}

	//--------------------------------------------------------------
	private List<GameEntity>	getGreatestIllnessEntities(float _fValue)
	{
		List<GameEntity> aoRes = new List<GameEntity>();

		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			if (!oEntity.isFollower() && !oEntity.isCrystal() && !oEntity.m_oCombat.isDead(false) && oEntity.CurrentIllness >= _fValue)
			{
				aoRes.Add(oEntity);
			}
		}

		return aoRes;
	}

	//--------------------------------------------------------------
	private CampfireEvent	m_oToTest
	{
		get
		{
			return SceneSingleton<Campfire>.Instance.m_oToTest;
		}
	}

	//--------------------------------------------------------------
	public override void	activate()
	{
		base.activate();

		// A local list despite its prefix. checkEvents captures it, so weights removed during a
		// fallback stay removed for the recursive call.
		List<ProbabilityPair<int>>	m_aeEventTypes	= new List<ProbabilityPair<int>>();
		m_oCurrentEvent = null;
		m_oCurrentSkill = null;

		m_bLaunchEventSkill		= false;

		m_aoCampfireEvents.Clear();

		// Read once and used for three things: the entry roll, the type weighting and the
		// risk-event window.
		float fRisk = SceneSingleton<Campfire>.Instance.getRiskPercentage();

		// UTILITY FUNCTIONS --------------------------------------------
		void	checkEvents()
		{
			m_aoCampfireEvents.Clear();

			// eTypes 0:risk, 1:corruption, 2:illness, 3:hunger

			ProbabilityUtils.normalizeProbabilities(m_aeEventTypes);
			// Weights are normalized again on every call, so after a type is removed the remaining
			// ones still add up to a full distribution.
			int iEventType = ProbabilityUtils.getRandom<int>(m_aeEventTypes, "NODE", "[UpdateCampfireEvents] Select event type");
			float fThreshold = 0;

			if (iEventType == 0)		// RISK
			{
				// An event qualifies if its chance lies between the stat minus the dark threshold
				// (clamped at 0) and the stat itself. For example, with risk 0.6 and threshold 0.2
				// the window is 0.4 to 0.6.
				fThreshold = Mathf.Max(fRisk - SceneSingleton<Campfire>.Instance.m_fDarkEventThreshold, 0.0f);
				foreach (CampfireEvent oEvent in SceneSingleton<Campfire>.Instance.m_aoRiskEvents)
				{
					if (oEvent.areConditionsMet() && Utils.isBetween(oEvent.m_oChanceToHappen, fThreshold, fRisk))
					{
						m_aoCampfireEvents.Add(oEvent);
					}
				}
			}
			else if (iEventType == 1)	// CORRUPTION
			{
				float fGreatestCorruption = getGreatestCorruption();
				fThreshold = Mathf.Max(fGreatestCorruption - SceneSingleton<Campfire>.Instance.m_fDarkEventThreshold, 0.0f);
				foreach (CampfireEvent oEvent in SceneSingleton<Campfire>.Instance.m_aoCorruptionEvents)
				{
					if (oEvent.areConditionsMet() && Utils.isBetween(oEvent.m_oChanceToHappen, fThreshold, fGreatestCorruption))
					{
						m_aoCampfireEvents.Add(oEvent);
						// An owner is assigned to each qualifying event, drawn at random from the
						// members tied for the top corruption, even though only one event is kept
						// later.
						oEvent.setSkillOwner(RandomUtils.getRandomElement(getGreatestCorruptionEntities(fGreatestCorruption), "NODE", "[UpdateCampfireEvent] Get entity from most corrupted"));
					}
				}
			}
			else if (iEventType == 2)	// ILLNESS
			{
				float fGreatestIllness = getGreatestIllness();
				fThreshold = Mathf.Max(fGreatestIllness - SceneSingleton<Campfire>.Instance.m_fDarkEventThreshold, 0.0f);
				foreach (CampfireEvent oEvent in SceneSingleton<Campfire>.Instance.m_aoIllnessEvents)
				{
					if (oEvent.areConditionsMet() && Utils.isBetween(oEvent.m_oChanceToHappen, fThreshold, fGreatestIllness))
					{
						m_aoCampfireEvents.Add(oEvent);
						oEvent.setSkillOwner(RandomUtils.getRandomElement(getGreatestIllnessEntities(fGreatestIllness), "NODE", "[UpdateCampfireEvent] Get entity from most ill"));
					}
				}
			}
			else if (iEventType == 3)	// HUNGER
			{
				float fGreatestHunger = getGreatestHunger();
				fThreshold = Mathf.Max(fGreatestHunger - SceneSingleton<Campfire>.Instance.m_fDarkEventThreshold, 0.0f);
				foreach (CampfireEvent oEvent in SceneSingleton<Campfire>.Instance.m_aoStarvingEvents)
				{
					if (oEvent.areConditionsMet() && Utils.isBetween(oEvent.m_oChanceToHappen, fThreshold, fGreatestHunger))
					{
						m_aoCampfireEvents.Add(oEvent);
						oEvent.setSkillOwner(RandomUtils.getRandomElement(getGreatestHungerEntities(fGreatestHunger), "NODE", "[UpdateCampfireEvent] Get entity from most hunger"));
					}
				}
			}

			// If the chosen type yields no event, the type is dropped and another is drawn from
			// the remaining weights. The search ends when a type matches or no types are left.
			if (m_aoCampfireEvents.Count == 0)
			{
				// SEARCH ANOTHER EVENT
				for (int i = 0; i < m_aeEventTypes.Count; i++)
				{
					if (m_aeEventTypes[i].value == iEventType)
						m_aeEventTypes.RemoveAt(i);
				}

				if (m_aeEventTypes.Count > 0)
					checkEvents();
			}
			else
			{
				// SELECT ONLY ONE EVENT
				CampfireEvent oSelectedRandomEvent = RandomUtils.getRandomElement(m_aoCampfireEvents, "NODE", "[UpdateCampfireEvent] Select event");
				m_aoCampfireEvents.Clear();
				m_aoCampfireEvents.Add(oSelectedRandomEvent);
			}
		}

		// Nothing happens during a tutorial, at zero risk, or when the roll is above the risk. For
		// example, a roll of 0.5 against risk 0.3 goes straight to the next state.
		if (SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene() || fRisk == 0.0f || RandomUtils.value("NODE", "[UpdateCampfireEvent] Check risk event") > fRisk)
		{
			toNextState();
			return;
		}
		

		// Started before the event search, so if no event is found, the update path with both
		// fields null waits this delay and then leaves.
		m_oTimer.start(m_fSkillStartDelay);

		// fMaxList becomes the largest of risk and the three stats, minus the dark threshold. For
		// example, risk 0.5, corruption 0.3, illness 0.8 and threshold 0.2 give 0.6, so only
		// illness is weighted.
		float fMaxList = fRisk;
		if (fMaxList < getGreatestCorruption())
			fMaxList = getGreatestCorruption();			
		if (fMaxList < getGreatestIllness())
			fMaxList = getGreatestIllness();
		if (fMaxList < getGreatestHunger())
			fMaxList = getGreatestHunger();

		fMaxList -= SceneSingleton<Campfire>.Instance.m_fDarkEventThreshold;

		// Each type within the threshold of the top stat gets a fixed weight. Corruption also
		// needs at least 0.25, and illness and hunger need a value above 0.
		if (fRisk >= fMaxList)
			ProbabilityUtils.Add(m_aeEventTypes, 0, 0.1f);
		if (getGreatestCorruption() >= fMaxList && getGreatestCorruption() >= 0.25f)
			ProbabilityUtils.Add(m_aeEventTypes, 1, 0.2f);
		if (getGreatestIllness() >= fMaxList && getGreatestIllness() > 0 )
			ProbabilityUtils.Add(m_aeEventTypes, 2, 0.35f);
		if (getGreatestHunger() >= fMaxList && getGreatestHunger() > 0)
			ProbabilityUtils.Add(m_aeEventTypes, 3, 0.35f);

		checkEvents();

		if (m_aoCampfireEvents.Count > 0)
		{
			startNextEvent();
		}
	}

	//--------------------------------------------------------------
	private void	startNextEvent()
	{
		// Takes the front event, shows it, hides the party and plays the dark event sound. From
		// here update waits for the continue button.
		m_oCurrentEvent  = m_aoCampfireEvents[0];
		m_aoCampfireEvents.RemoveAt(0);
		m_oCurrentEvent.startEvent();

		setPeopleVisible(false);
		SceneSingleton<SoundManager>.Instance.m_oDarkEventSound.play(1, false, null);		
	}

	//--------------------------------------------------------------
	public override void	update()
	{
		base.update();

		// The branch order matters: the pending launch is checked first, then the idle timer path,
		// then the waiting event, then the running skill.
		if(m_bLaunchEventSkill)
		{
			m_bLaunchEventSkill = false;
			m_oCurrentSkill = m_oCurrentEvent.startSkill();
			// The event is cleared so that later updates take the skill branch.
			m_oCurrentEvent = null;

			// The feedback timer starts at launch, so it runs at the same time as the skill.
			m_oTimer.start(m_fFeedbackTime);
		}
		else if (m_oCurrentSkill == null && m_oCurrentEvent == null)
        {
            	if (m_oTimer.isFinished())	// TIMER FOR FEEDBACK PRESENTATION
                {
                    if (m_aoCampfireEvents.Count > 0) // IF THERE ARE ANOTHER EVENTS
                    {
                        startNextEvent();
                    }
                    else
                    {
                        // The next state is switched explicitly before toNextState.
                        if (m_oNextState != null)
                            m_oNextState.changeToMe();
                        toNextState();
                    }
                }
		}
		else if (m_oCurrentEvent != null)
		{
			// The event waits until the dark event continue button is clicked. It then restores
			// the party and flags the skill launch for the next update.
			if (CursorManager.TargetClicked == SceneSingleton<CombatUI>.Instance.m_oCampfireDarkEventContinueButton)
			{
				SceneSingleton<CombatUI>.Instance.hideCampfireEvent();
				setPeopleVisible(true);

				m_oTimer.start(m_fSkillStartDelay);
				m_bLaunchEventSkill = true;
			}
		}
		else if (m_oCurrentSkill != null)
		{
			// A skill that has finished, or whose component is no longer active, is cleaned and
			// dropped. update then waits on the feedback timer.
			if (m_oCurrentSkill.hasFinishedSequence() || !m_oCurrentSkill.isActiveAndEnabled)
			{
				m_oCurrentSkill.cleanAllSteps();
				m_oCurrentSkill = null;
			}
			else
			{
				// The skill is driven by this update call rather than by its own.
				m_oCurrentSkill.update();
			}
		}
	}

	//--------------------------------------------------------------
	private void	setPeopleVisible(bool _bValue)
	{
		// Applies to every campfire member, including followers, crystals and dead members. Their
		// visuals, UI and cursor targeting are all toggled.
		foreach (GameEntity oEntity in SceneSingleton<Campfire>.Instance.m_aoMembers)
		{
			oEntity.m_oCharacterVisual.gameObject.SetActive(_bValue);
			oEntity.m_oElementUI.gameObject.SetActive(_bValue);
			oEntity.m_oSelectable.enableCursorTarget(_bValue);
		}
	}
}
