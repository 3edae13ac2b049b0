/*
 * Wraps a serialized MonoBehaviour that implements ItemInterface and decides how many of its item
 * to give. A ResourceProbabilityTable supplies the quantity stored on its last draw. An Item that
 * is a resource, skill or special draws a quantity from m_eLootQuantity, and anything else gets 1.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemInterfaceClass {

	[SerializeField]
	public MonoBehaviour m_oItemInterface;

	[SerializeField]
	private float m_fProgressionOffset;

	//Resource
	[SerializeField]
	public ResourcesGroup m_eLootQuantity;

	private ItemInterface m_oInterfacedPair;



	public ItemInterface getItemInterface() {
		// Throws InvalidCastException if the behaviour does not implement ItemInterface.
		m_oInterfacedPair = (ItemInterface)m_oItemInterface;
		ProbabilityTable l_oPT = m_oItemInterface as ProbabilityTable;

		return m_oInterfacedPair;
	}

	public int getQuantity(float _fExtraLuck) {
		int l_iResult = 1;

		if (getItemInterface() as ResourceProbabilityTable != null) {
			l_iResult = ResourceProbabilityTable.m_iQuantity;
		} else if(showQuantity()) {
			l_iResult = m_eLootQuantity.getResourceQuantity(_fExtraLuck);
		}

		return l_iResult;
	}


	private bool isResource() {
		return m_oItemInterface as Item != null && (getItemInterface().getItem().isResource() || getItemInterface().getItem().isSkill());
	}

	private bool isSpecial() {
		return m_oItemInterface as Item != null && getItemInterface().getItem().isSpecial();
	}

	public bool showQuantity() {
		return isResource() || isSpecial();
	}
}
