/*
 * Turns the run's earthglass pieces into crystal experience over several frames at the end-of-run
 * bar speed, handling level-ups and crystal-skill unlocks, then moves to m_oNextState. activate
 * caps the pieces, takes a snapshot of the experience, records unlocks already reached and plays
 * jewel-marker events. update commits whole pieces, pauses after each level-up, and calls
 * updateJewelUnlocks and checkIfAnyUnlockIsObtained. The second of these assigns a random jewel
 * skill that is not yet unlocked to a newly obtained unlock. deactivate plays finish events when
 * no jewel was unlocked at the current level.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class EndRunCrystalLevelup : Behavior
{
	public	State		m_oNextState;
	/// <summary>
	/// Pieces still to convert, capped in activate.
	/// </summary>
	private float		m_fEarthglassPiecesLeft;
	private float		m_fInitialExperience;
	/// <summary>
	/// Experience animated since activation or the last level-up; it is added to
	/// m_fInitialExperience for the bar.
	/// </summary>
	private float		m_fExperience;
	private bool		m_bChangeText;

	[SerializeField] GameObject m_oOnCommonJewel;
	[SerializeField] GameObject m_oOnLevelUpEvents;
	[SerializeField] GameObject m_oOnUnlockJewelEvents;
	[SerializeField] GameObject m_oOnFinishNoJewelUnlockLastLevel;
	[SerializeField] GameObject m_oOnNoEarthglassPieces;
	[SerializeField] GameObject m_oOnEarthglassPieces;
	[SerializeField] GameObject m_oOnAlreadyUnlockedJewel;

	[Range(0f,2f)]
	[SerializeField] float m_fWaitingTimeBetweenLevelUps;

	private float m_fWaitingTime;

	List<Unlockable> m_aoDisplayedUnlocks = new List<Unlockable>();
	private List<Unlockable> m_aoObtainedUnlocks = new List<Unlockable>();
	/// <summary>
	/// Whole pieces already committed since the last level-up, so m_fExperience minus this is the
	/// fraction still pending.
	/// </summary>
	private float m_fAddedExp;
	/// <summary>
	/// Set when a jewel was shown or granted at the current level; it suppresses further
	/// updateJewelUnlocks scans and decides the deactivate events.
	/// </summary>
	private bool m_bAnyJewelUnlockCurrentLevel;
	public override void activate()
	{
		int iLastLevel = SceneSingleton<GameCommon>.Instance.getCrystalToMaxLevel();

		m_bChangeText = false;
		// With 50 pieces and a cap of 30, 30 pieces are spent.
		m_fEarthglassPiecesLeft = (DataManager.SaveDataRun.m_iEarthglassPieces > iLastLevel) ? iLastLevel : DataManager.SaveDataRun.m_iEarthglassPieces;

		m_fInitialExperience = DataManager.SaveDataProgression.m_iCrystalExp;
		m_fExperience = 0;
		base.activate();

		m_aoObtainedUnlocks.Clear();
		m_aoDisplayedUnlocks.Clear();
		m_aoObtainedUnlocks.Clear();
		// Fills m_aoDisplayedUnlocks with unlocks already met, so later scans react only to new
		// ones.
		updateJewelUnlocks(true);
		m_fAddedExp = 0;
		m_bAnyJewelUnlockCurrentLevel = false;
		if(SceneSingleton<ManagementUI>.Instance.m_oCrystalJewelUnlock.activeSelf)
		{
			// At least half of the next-level experience (60 of 100, for example) counts as the
			// jewel for this level already being unlocked.
			if(((float)DataManager.SaveDataProgression.m_iCrystalExp / (float)SceneSingleton<GameCommon>.Instance.CrystalNextLevelExp) >= 0.5f)
			{
				HOCUtils.playHOCEvents(m_oOnAlreadyUnlockedJewel);
				m_bAnyJewelUnlockCurrentLevel = true;
			}
			else
			{
				if(m_fEarthglassPiecesLeft == 0)
				{
					HOCUtils.playHOCEvents(m_oOnNoEarthglassPieces);
				}
				else
				{
					HOCUtils.playHOCEvents(m_oOnEarthglassPieces);
				}
			}
		}
	}

	public override void deactivate()
	{
		base.deactivate();
		if(!m_bAnyJewelUnlockCurrentLevel)
		{
			HOCUtils.playHOCEvents(m_oOnFinishNoJewelUnlockLastLevel);
		}
	}

	/// <summary>
	/// Scans crystal-skill unlocks that are unlocked, not saved and not yet displayed, and adds
	/// each one to the displayed list. When the first requirement's cost equals the current crystal
	/// level, it also plays the common jewel event, with the marker placed from the second cost.
	/// Returns true if any unlock was new.
	/// </summary>
	bool updateJewelUnlocks(bool _bTriggerHOC)
	{
		bool bAnyUnlockedNotShown = false;
		SceneSingleton<ManagementUI>.Instance.updateCrystalJewelUnlockMarker();
		for(int i = 0; i < SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.Count; i++)
		{
			Unlockable oUnlockable = SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks[i];
			if(oUnlockable.m_eUnlock == eUnlock.CRYSTAL_SKILL)
			{
				if(oUnlockable.isUnlocked() && !DataManager.SaveDataProgression.m_asUnlocks.Contains(oUnlockable.ID) && !m_aoDisplayedUnlocks.Contains(oUnlockable))
				{
					if(oUnlockable.m_aoRequirements[0].m_iCost == DataManager.SaveDataProgression.m_iCrystalLevel && _bTriggerHOC)
					{
						m_oOnCommonJewel.GetComponent<SetObjectLocalPosition>().Percentage = oUnlockable.m_aoRequirements[0].getSecondCost();
						HOCUtils.playHOCEvents(m_oOnCommonJewel);
					}
					m_aoDisplayedUnlocks.Add(oUnlockable);
					bAnyUnlockedNotShown = true;
				}
			}
		}
		return bAnyUnlockedNotShown;
	}

	/// <summary>
	/// Takes the first displayed unlock that is missing from the obtained list, is unlocked and is
	/// not yet recorded; at most one is handled per call.
	/// </summary>
	void checkIfAnyUnlockIsObtained()
	{
		Unlockable[] aoUnlocks = SceneSingleton<GameCommon>.Instance.getObtainedUnlocks().ToArray();
		Unlockable oUnlockableUnlockJewelSkill = null;
		bool bNewObtained = false;
		for(int i = 0; i < m_aoDisplayedUnlocks.Count; i++)
		{
			oUnlockableUnlockJewelSkill = m_aoDisplayedUnlocks[i];
			if(!Utils.contains(aoUnlocks, oUnlockableUnlockJewelSkill))
			{
				if(oUnlockableUnlockJewelSkill.isUnlocked() && !m_aoObtainedUnlocks.Contains(oUnlockableUnlockJewelSkill))
				{
					m_aoObtainedUnlocks.Add(oUnlockableUnlockJewelSkill);
					bNewObtained = true;
					break;
				}
			}
		}
		if (!bNewObtained)
		{
			return;
		}
		List<ActivePassiveSkill> aoJewels = new List<ActivePassiveSkill>(SceneSingleton<GameCommon>.Instance.UnlockableJewelSkills);
		List<string> aoAllJewelsUnlocked = new List<string>();

		foreach(string skill in SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asJewelSkillsUnlocked)
		{
			aoAllJewelsUnlocked.Add(skill);
		}

		// The list is copied and then cleared, so it ends this call holding at most the skill
		// picked here.
		SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asJewelSkillsUnlocked.Clear();

		foreach(ILevelUpReward reward in SceneSingleton<GameCommon>.Instance.UnlockedJewelSkills)
		{
			string sSkillID = reward.getID();
			aoAllJewelsUnlocked.Add(sSkillID);
		}

		// i advances only when nothing is removed, because RemoveAt shifts the next jewel into
		// index i.
		for(int i = 0; i < aoJewels.Count;)
		{
			ActivePassiveSkill oJewel = aoJewels[i];
			if(aoAllJewelsUnlocked.Contains(oJewel.Skills[0].getID()))
			{
				aoJewels.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}

		// When every jewel skill is already unlocked, the unlock keeps its current reward.
		if(!Utils.isNullOrEmpty(aoJewels))
		{
			ActivePassiveSkill oJewel = RandomUtils.getRandomElement(aoJewels, "RUN", "[EndRunCrystalLevelUp] Select jewel skill");
			oUnlockableUnlockJewelSkill.Reward = oJewel.Skills[0];
			oUnlockableUnlockJewelSkill.m_sName = Utils.getTranslation("ui_unlock_gem") + " " + oUnlockableUnlockJewelSkill.Reward.getName();
			oUnlockableUnlockJewelSkill.m_sDescription = Utils.getTranslation("ui_unlock_gemdescription");
			oUnlockableUnlockJewelSkill.m_oIcon = oUnlockableUnlockJewelSkill.Reward.getIcon();
			SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asJewelSkillsUnlocked.Add(oJewel.Skills[0].getID());
			DataManager.SaveDataProgression.m_asJewelSkillForFirstUse.Add(oJewel.Skills[0].getID());
			DataManager.SaveDataProgression.m_asJewelSkillUnlockedIDs.Add(oJewel.Skills[0].getID());
			HOCUtils.playHOCEvents(m_oOnUnlockJewelEvents);
			m_bAnyJewelUnlockCurrentLevel = true;
		}
	}

	public override void update()
	{
		base.update();
		// Conversion pauses for m_fWaitingTimeBetweenLevelUps after each level-up.
		if(m_fWaitingTime > 0)
		{
			m_fWaitingTime -= Time.deltaTime;
		}
		else
		{

			// Finish path: the continue text is set once, a final obtain check runs, then the next
			// state starts.
			if(SceneSingleton<GameCommon>.Instance.isCrystalMaxLevel() || m_fEarthglassPiecesLeft <= 0)
			{
				if(!m_bChangeText)
				{
					m_bChangeText = true;
					if(SceneSingleton<GameCommon>.Instance.hasUnlockeds())
					{
						SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueText.text = Utils.getTranslation("end_run_getunlocks");
					}
					else
					{
						SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueText.text = Utils.getTranslation("ui_continue");
					}
				}
				checkIfAnyUnlockIsObtained();

				m_oNextState.changeToMe();
			}
			else
			{
				float fSpeed = StateMachineSingleton<EndRunManager>.Instance.getCrystalExperienceBarSpeed();
				// At a speed of 20 per second and a 0.05 s frame, 1.0 piece is spent.
				float fSpeedRepped = fSpeed * Time.deltaTime;
				float fValue;
				if(fSpeedRepped < m_fEarthglassPiecesLeft)
				{
					// With m_fExperience 2.7, m_fAddedExp 2 and a step of 0.6, fValue is 1.3, so
					// one piece is committed.
					fValue = m_fExperience - m_fAddedExp + fSpeedRepped;
					m_fExperience += fSpeedRepped;
				}
				else
				{
					// The final step spends everything left at once.
					fValue = m_fEarthglassPiecesLeft;
					m_fExperience += m_fEarthglassPiecesLeft;
				}
				if(fValue > 0f)
				{
					// Only whole pieces leave the save data; fractions keep accumulating across
					// frames.
					int iAmount = Mathf.FloorToInt(fValue);
					SceneSingleton<ManagementUI>.Instance.updateEndrunCrystalExpBar(m_fInitialExperience + m_fExperience);
					if(iAmount > 0)
					{
						m_fAddedExp += iAmount;
						DataManager.SaveDataRun.m_iEarthglassPieces -= iAmount;
						m_fEarthglassPiecesLeft = m_fEarthglassPiecesLeft - iAmount;
						// A true result is treated as a level-up: the bar restarts from the saved
						// experience, the counters reset, the text shows level + 1, and the pause
						// starts.
						if(SceneSingleton<GameCommon>.Instance.addCrystalExp(iAmount))
						{
							m_bAnyJewelUnlockCurrentLevel = false;
							m_fExperience = DataManager.SaveDataProgression.m_iCrystalExp;
							m_fInitialExperience = 0;
							m_fAddedExp = 0;
							HOCUtils.playHOCEvents(m_oOnLevelUpEvents);
							SceneSingleton<ManagementUI>.Instance.m_oEndRunCrystalLevelText.text = (DataManager.SaveDataProgression.m_iCrystalLevel + 1).ToString();
							m_fWaitingTime = m_fWaitingTimeBetweenLevelUps;
						}
						else
						{
							if(!m_bAnyJewelUnlockCurrentLevel)
							{
								// Between level-ups, new unlocks are looked for until one is found
								// for this level.
								m_bAnyJewelUnlockCurrentLevel = updateJewelUnlocks(true);
							}
						}
						SceneSingleton<ManagementUI>.Instance.updateEndRunCrystalExperienceBarText((int)(m_fInitialExperience + m_fExperience));
					}

					checkIfAnyUnlockIsObtained();
				}
				// When pieces run out mid-animation, the state switches and one more obtain check
				// runs.
				if(m_fEarthglassPiecesLeft <= 0f)
				{
					m_oNextState.changeToMe();
					checkIfAnyUnlockIsObtained();
				}
			}
		}
	}
}
