/*
 * Draws skill rewards in two steps. getBaseRarity weights the four rarities from the row
 * interpolated at the run's current progression, scales them by the character's skill-rarity
 * effects, and draws one with the caller's extra luck. getSkill gives that rarity an
 * m_fUpgradeRarityProbability chance to step up by one. It then returns the first non-excluded
 * reward that fits, stepping rarity down when nothing does. The character passed in is kept in
 * m_oPartyCharacter because applySkillRarityModifiers reads it.
 */
using UnityEngine;
using System.Collections.Generic;



public class SkillProbabilityTable : ProbabilityTable {
	private PartyCharacterData m_oPartyCharacter;

	[SerializeField]
	[Range(0, 1)]
	private float m_fUpgradeRarityProbability;
	public eSkillRarity getBaseRarity(PartyCharacterData _oEntity, float _fExtraLuck)
	{
		m_oPartyCharacter = _oEntity;

		m_fRowProgression = GameCommon.CurrentRun.getProgression();

		float l_fLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100);

		TableRow l_oRow = getInterpolatedRow();
		List<ProbabilityPair<eSkillRarity>> l_aoPairs = new List<ProbabilityPair<eSkillRarity>>() {
			new ProbabilityPair<eSkillRarity>( eSkillRarity.Legendary,  l_oRow.m_f4 ),
			new ProbabilityPair<eSkillRarity>( eSkillRarity.Epic, l_oRow.m_f3 ),
			new ProbabilityPair<eSkillRarity>( eSkillRarity.Rare, l_oRow.m_f2 ),
			new ProbabilityPair<eSkillRarity>( eSkillRarity.Common, l_oRow.m_f1 ),
		};
		ProbabilityUtils.normalizeProbabilities(l_aoPairs);
		applySkillRarityModifiers(l_aoPairs);
		return ProbabilityUtils.getRandomWithLuck(l_aoPairs, "NODE", "[SkillProbabilityTable] Select skill base rarity", _fExtraLuck);
	}

	public ILevelUpReward getSkill(PartyCharacterData _oEntity, ILevelUpReward[] _aoAvailableRewards, ILevelUpReward[] _aoExcludeRewards, float _fExtraLuck, eSkillRarity _eBaseRarity) {
		m_oPartyCharacter = _oEntity;
		m_fRowProgression = GameCommon.CurrentRun.getProgression();

		float l_fLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100) + _fExtraLuck;

		TableRow l_oRow = getInterpolatedRow();
		List<ProbabilityPair<eSkillRarity>> l_aoPairs = new List<ProbabilityPair<eSkillRarity>>() {
			new ProbabilityPair<eSkillRarity>( _eBaseRarity + 1,  m_fUpgradeRarityProbability  ),
			new ProbabilityPair<eSkillRarity>( _eBaseRarity, 1 - m_fUpgradeRarityProbability ),
		};
		ProbabilityUtils.normalizeProbabilities(l_aoPairs);

		eSkillRarity l_eRarity = ProbabilityUtils.getRandomWithLuck(l_aoPairs, "NODE", "[SkillProbabilityTable] Select skill rarity", l_fLuck);

		return getReward(_aoAvailableRewards, _aoExcludeRewards, l_eRarity);
	}

	private ILevelUpReward getReward(ILevelUpReward[] _aoRewards, ILevelUpReward[] _aoExcludeRewards, eSkillRarity _eRarity) {
		for (int i = 0; i < _aoRewards.Length; ++i) {
			if (!Utils.contains(_aoExcludeRewards, _aoRewards[i])) {
				// Common rewards pass this filter at any requested rarity, so a non-excluded
				// Common earlier in the array wins over a later reward of the exact rarity.
				if (_aoRewards[i].getRarity() == eSkillRarity.Common || _eRarity == _aoRewards[i].getRarity()) {
					return _aoRewards[i];
				}
			}
		}

		// Retries with the previous rarity until Common is reached. Only then does it fall back to
		// a random reward that ignores exclusions and rarity.
		if (_eRarity != eSkillRarity.Common) {
			return getReward(_aoRewards, _aoExcludeRewards, GameUtils.getPrevious(_eRarity));
		}

		if (_aoRewards.Length > 0) {
			return RandomUtils.getRandomElement(_aoRewards, "NODE", "[SkillProbabilityTable] Select a random skil with no filters applied");
		}


		return null;
	}

	private void applySkillRarityModifiers(List<ProbabilityPair<eSkillRarity>> _aoPairs) {
		eSkillRarity[] l_aeToApply = new eSkillRarity[] { eSkillRarity.Rare, eSkillRarity.Epic, eSkillRarity.Legendary, };

		foreach (eSkillRarity l_eRarity in l_aeToApply) {
			// Only rarities with a non-zero effect value are adjusted, and Common is never in the
			// list.
			float l_fValue = m_oPartyCharacter.getEffectSkillRarityValue(l_eRarity);
			if(l_fValue != 0) {
				ProbabilityUtils.applyLuckModifier(_aoPairs, l_eRarity, l_fValue);
			}
		}
	}

}
