/*
 * Rolls a column from the row at progression zero and advances the given equipment tier that many
 * steps, wrapping around through Utils.getNextCircular.
 */
using UnityEngine;


public class TransmutationProbabilityTable : ProbabilityTable {

	public eEquipmentTier getNewTier(eEquipmentTier iTier) {
		float l_fLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100);
		Deb.log("Luck for getting a new item in the transmutation stone -> " + l_fLuck.ToString());

		m_fRowProgression = 0;
		int l_iProb = getColumnWithProbInterpolated();

		for(int c = 0; c < l_iProb; ++c) {
			iTier = Utils.getNextCircular(iTier);
		}

		return iTier;
	}


}
