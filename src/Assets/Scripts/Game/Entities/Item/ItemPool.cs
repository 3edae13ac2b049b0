/*
 * Picks one Item through the ItemInterface contract in one of two modes set by the serialized
 * State. The Old mode draws from the weighted m_aoItemLists itself, with luck from the Luck100
 * modifier plus any extra luck, applied only when m_bAffectedByLuck is set. The ControlledRandom
 * mode hands every request to m_oPool with luck fixed at zero. The no-repeat path compares item
 * IDs rather than Item objects, so the drawn ID is matched back to the list afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPool : MonoBehaviour, ItemInterface {


	public bool m_bAffectedByLuck;

	[SerializeField]
	private State m_eType;


	public List<ProbabilityPair<Item>> m_aoItemLists = new List<ProbabilityPair<Item>>();
	[SerializeReference]
	private ControlledRandom_ItemPool m_oPool;

	private enum State
	{
		Old,
		ControlledRandom
	}

	public Item getItem(float _fExtraLuck = 0) {
		if (m_eType == State.Old) {
			float l_fLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100) + _fExtraLuck;

			if (m_aoItemLists.Count > 0) {
				return ProbabilityUtils.getRandomWithLuck(m_aoItemLists, "NODE", "[ItemPool] Select item", m_bAffectedByLuck ? l_fLuck : 0);
			} else {
				return null;
			}
		} else {
			return m_oPool.getItem(0);
		}
	}

	public int getItemQuantity() {
		return 1;
	}

	public Item getItemWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0) {
		if (m_eType == State.Old) {
			List<string> l_aoRepeatedIDs = new List<string>();
			foreach (Item l_oItem in _aoRepeated) {
				// Resources are kept out of the exclusion list, so a resource already drawn can be
				// picked again.
				if (!l_oItem.isResource())
					l_aoRepeatedIDs.Add(l_oItem.ID);
			}


			List<ProbabilityPair<string>> l_aoPairs = new List<ProbabilityPair<string>>();
			foreach (var l_oPair in m_aoItemLists) {
				ProbabilityPair<string> l_oConvertedPair = new ProbabilityPair<string>(l_oPair.value.ID, l_oPair.p.m_fWeight);
				l_aoPairs.Add(l_oConvertedPair);
			}
			ProbabilityUtils.normalizeProbabilities(l_aoPairs);

			if (m_aoItemLists.Count > 0)
			{

				float l_fLuck = m_bAffectedByLuck ? SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100) + _fExtraLuck : 0;
				string l_eResultID = ProbabilityUtils.getRandomWithoutRepeating(l_aoPairs, l_aoRepeatedIDs, "NODE", "[ItemPool] Select item without repeating", l_fLuck);

				foreach (var l_oItem in m_aoItemLists)
				{
					// If several entries share the winning ID, the first one in list order is
					// returned.
					if (l_oItem.value.ID == l_eResultID) return l_oItem.value;
				}
				return null;
			}
			else
			{
				return null;
			}
		} else {
			return m_oPool.getItemWithoutRepeating(_aoRepeated, 0);
		}

	}

	/// <summary>
	/// Added entries get weight 1, whatever weights the existing entries have.
	/// </summary>
	public void add(Item _oItem) {
		m_aoItemLists.Add(new ProbabilityPair<Item>(_oItem, 1));
	}
}
