/*
 * Decides whether a recruit can be offered and which adventurer it is. Each unlocked recruit is
 * weighted down by how many party characters already share its class. The weights are rebuilt in a
 * reused list, passed through normalizeProbabilities and drawn with a random call tagged "NODE".
 * createRandomCharacter builds party data from an entity and assigns it a starting blight from run
 * progression, the current act and a luck roll.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RecruitManager : SceneSingleton<RecruitManager>
{
	public List<Adventurer> m_aoRecruitItems;

	public List<float> m_afRecruitChanceByPartySize = new List<float>{0.6f, 0.3f, 0.1f, 0f};
	public int m_iMinNodesCompletedToRecruit = 3;
	public int m_iMinNodesBetweenRecruits = 2;

	private List<ProbabilityPair<Item>> m_aoRecruitsProbabilities = new List<ProbabilityPair<Item>>();

	public bool checkRecruiting()
	{
		// True only when getAdventurersCountWithoutCrystal returns two or fewer and
		// m_iRuneOfReplacementUses is above zero.
		return SceneSingleton<GameCommon>.Instance.getAdventurersCountWithoutCrystal() <= 2 && DataManager.SaveDataRun.m_iRuneOfReplacementUses > 0;
	}

	public Item getRecruit()
	{
		// The list is a field reused across calls, so it is emptied first. Otherwise earlier
		// candidates would stay in the draw.
		m_aoRecruitsProbabilities.Clear();

		foreach (Adventurer oRecruit in m_aoRecruitItems)
		{
			// Recruits whose class is not unlocked get no entry, so they can never be drawn.
			if (!SceneSingleton<GameCommon>.Instance.isClassUnlock(oRecruit.getAdventurerClass(), false))
			{
				continue;
			}

			int iSameClassCount = DataManager.SaveDataRun.m_aoCharacters.Count(oCharacter => oCharacter.EntityPrefab.m_oHero?.m_eAdventurerClass == oRecruit.getAdventurerClass());
			// Example: no same-class characters gives 1. One gives 1 - 0.85 = 0.15. Two gives
			// -0.7, which is clamped up to 0.05, so duplicates stay possible but rare.
			float fProbability = Mathf.Clamp(1f - 0.85f * iSameClassCount, 0.05f, 1f);
			m_aoRecruitsProbabilities.Add(new ProbabilityPair<Item>(oRecruit, fProbability));
		}

		ProbabilityUtils.normalizeProbabilities(m_aoRecruitsProbabilities);
		return ProbabilityUtils.getRandom(m_aoRecruitsProbabilities, "NODE", "[RecruitManager] Select recruit", 0f);
	}

	private void setBlight(PartyCharacterData _oChar)
	{
		// The act enum is cast to int before scaling. Example: progression 0.4 in act value 2
		// gives 0.4*50 + 2*15 = 50 before the luck reduction.
		float fBlight = GameCommon.CurrentRun.getProgression() * 50f + (int)DataManager.SaveDataProgression.m_eCurrentAct * 15;
		float fLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100);
		// Subtracts twice a roll between 30% and 100% of the Luck100 total. With luck 20 the roll
		// is 6 to 20, so 12 to 40 is removed. The result is not clamped and can drop below zero.
		fBlight -= RandomUtils.range("RUN", fLuck * 0.3f, fLuck, "[RecruitManager] Blight reduction") * 2f;
		_oChar.m_fBlight = fBlight;
	}

	public PartyCharacterData createRandomCharacter(GameEntity _oEntity, bool _bIsPrimaryHero, int _iLevel = -1)
	{
		// A null entity yields null instead of a character, so callers must check the result.
		if (_oEntity == null)
		{
			return null;
		}

		PartyCharacterData oCharacter = PartyCharacterData.createCharacter(_oEntity, _bIsPrimaryHero, true, true);
		setBlight(oCharacter);
		return oCharacter;
	}
}
