using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemSpawner {


	//USABLE: The item is is still on the run, so it means that it can show up again in another position
	//NOT USABLE: The item is on the current deck of shops or rewards
	public bool m_bUsable;

	//NOT OWNED: The item is not on any of the containers of the DataManager
	public bool m_bNotOwned;

	//NOT REPEATED: The item is not in the pool, so it can show up again on another instance
	public bool m_bNotRepeated;

	//IT MAKES SURE THERE IS A ITEM SPAWNED
	public bool m_bNotNullable;

	public List<ProbabilityPair<ItemInterfaceClass>> m_aoItemLists = new List<ProbabilityPair<ItemInterfaceClass>>();


	[SerializeField]
	[Range(0, 1)]
	private float m_fExtraLuck = 0;

	[SerializeField]
	private bool m_bExcludeInitialClassesInParty = false;

	private int m_iQuantity;




	private Item[] getNonUsableItems() {
		List<Item> l_aoItems = new List<Item>();

		foreach (var l_oItem in SceneSingleton<ContentManager>.Instance.m_aoAllItems) {
			bool l_bUsable = GameCommon.CurrentRun.isItemUsable(l_oItem);

			// Adventurers of a class in the chosen party count as non-usable when this is set.
			if (m_bExcludeInitialClassesInParty) {
				Adventurer l_oAdv = l_oItem as Adventurer;
				if (l_oAdv != null) {
					if (isClassInStartingParty(l_oAdv.getAdventurerClass())) {
						l_bUsable = false;
					}
				}
			}

			if (!l_bUsable) {
				l_aoItems.Add(l_oItem);
			}

		}

		return l_aoItems.ToArray();
	}

	/// <summary>
	/// With m_bNotNullable, an empty draw is retried with filters dropped one by one: owned items
	/// first, then non-usable ones. Repeats stay excluded.
	/// </summary>
	public Item getItem()
	{
		Item l_oResult = getItemInternal();

		bool l_bPreviousIsNotOwned = m_bNotOwned;
		bool l_bPreviousIsUsable = m_bUsable;
		if (m_bNotNullable)
		{
			if (Utils.isNull(l_oResult) && m_bNotOwned)
			{
				m_bNotOwned = false;
				l_oResult = getItemInternal();

			}

			if (Utils.isNull(l_oResult) && m_bUsable)
			{
				m_bUsable = false;
				l_oResult = getItemInternal();

			}
			// Flags are restored so the next call starts with the configured filters.
			m_bNotOwned = l_bPreviousIsNotOwned;
			m_bUsable = l_bPreviousIsUsable;
		}
		return l_oResult;
	}

	private Item getItemInternal() {
		if (Utils.isNullOrEmpty(m_aoItemLists)) {
			return null;
		}


		List<Item> l_aoToNotRepeat = new List<Item>();
		if (m_bNotRepeated) {
			l_aoToNotRepeat.AddRange(m_aoUsedItems);
		}

		if (m_bNotOwned) {
			l_aoToNotRepeat.AddRange(SceneSingleton<GameCommon>.Instance.getInventory());
		}

		if (m_bUsable) {
			l_aoToNotRepeat.AddRange(getNonUsableItems());
		}

		ItemInterfaceClass l_oInterfaceClass;

		List<ItemInterfaceClass> l_oUsedInterfaceClass = new List<ItemInterfaceClass>();
		Item l_oItem =  null;

		//use the pool & if there is no item availabe in the pool use another pool
		while (l_oUsedInterfaceClass.Count < m_aoItemLists.Count && Utils.isNull(l_oItem))
		{
			l_oInterfaceClass = ProbabilityUtils.getRandomWithoutRepeating(m_aoItemLists, l_oUsedInterfaceClass, "NODE", "[ItemSpawner] Select item interface", 0);
			l_oUsedInterfaceClass.Add(l_oInterfaceClass);


			if(l_oInterfaceClass != null){
				if (l_oInterfaceClass.getItemInterface() == null)
				{
					// This return leaves m_iQuantity as set by the previous call.
					return null;
				}
				l_oItem = l_oUsedInterfaceClass[l_oUsedInterfaceClass.Count - 1].getItemInterface().getItemWithoutRepeating(l_aoToNotRepeat, m_fExtraLuck);
			}

		}

		if (!Utils.isNull(l_oItem))
		{
			m_aoUsedItems.Add(l_oItem);
			m_iQuantity = l_oUsedInterfaceClass[l_oUsedInterfaceClass.Count - 1].getQuantity(m_fExtraLuck);
		} else
		{
			m_iQuantity = 0;
		}

		return l_oItem;
	}

	private bool isClassInStartingParty(eAdventurerClass _eClass) {
		List<eAdventurerClass> l_aeClasses = SceneSingleton<GameCommon>.Instance.getChosenPartyClasses();
		for(int c = 0; c < l_aeClasses.Count; ++c) {
			if(l_aeClasses[c] == _eClass) {
				return true;
			}
		}

		return false;
	}

	public int getQuantity() {
		return m_iQuantity;
	}


	#region STATIC


	/// <summary>
	/// Shared by all spawners; every successful draw is added until cleanUsedItems. getUsedItems
	/// hands out this same list.
	/// </summary>
	private static List<Item> m_aoUsedItems = new List<Item>();
	public static void cleanUsedItems() {
		m_aoUsedItems.Clear();
	}

	public static List<Item> getUsedItems() {
		return m_aoUsedItems;
	}

	#endregion
}
