/*
 * Builds the sell screen for run resources. After clearing the item container it walks the five
 * resource kinds, reads each amount from the run save data and, for each kind held in positive
 * amount, clones the matching loot item and a store card template under the container. Cards show
 * the sale price and get a cursor priority of -4. The per-kind flags record which resources were
 * held at the last initialize.
 */
using UnityEngine;
using Rewired;

[System.Serializable]
public class StoreSellModule : MonoBehaviour
{	
	public Transform m_oItemsParent;

	private bool[] m_abHasObtainedAnyResource = new bool[(int)eResourceIndex.LastNoUse];
	/// <summary>
	/// LastNoUse only gives the count, sizing the flag array and bounding the loop.
	/// </summary>
	private enum eResourceIndex
	{
		Food,
		Booze,
		Wood,
		Herbs,
		Scrap,
		LastNoUse
	}

	public void initialize(Store _oStore)
	{
		resetScreen();
		
		// Reallocated on every initialize so flags from an earlier screen do not linger.
		m_abHasObtainedAnyResource = new bool[(int)eResourceIndex.LastNoUse];
		initializeGenericItems(_oStore);
	}

	protected virtual void resetScreen()
	{
		Utils.destroyChildren(m_oItemsParent);
	}

	protected virtual void initializeGenericItems(Store _oStore)
	{
		for (int i = 0; i < (int)eResourceIndex.LastNoUse; i++)
		{
			int iAmountResource = getResourceAmount(i);
			bool bAnyResourceThisType = iAmountResource > 0;

			m_abHasObtainedAnyResource[i] = bAnyResourceThisType;
			if (bAnyResourceThisType)
			{
				initializeResource(getResourceItem(i), iAmountResource, _oStore);
			}
		}
	}

	int getResourceAmount(int _iIndex)
	{
		switch(_iIndex)
		{		
			case (int)eResourceIndex.Food:
				return DataManager.SaveDataRun.m_iFood;
			case (int)eResourceIndex.Booze:
				return DataManager.SaveDataRun.m_iBooze;
			case (int)eResourceIndex.Wood:
				return DataManager.SaveDataRun.m_iWood;
			case (int)eResourceIndex.Herbs:
				return DataManager.SaveDataRun.m_iHerbs;
			case (int)eResourceIndex.Scrap:
				return DataManager.SaveDataRun.m_iScrap;
		}
		// Indices outside the five kinds give -1, which the caller treats as none held.
		return -1;
	}

	Item getResourceItem(int _iIndex)
	{
		switch(_iIndex)
		{		
			case (int)eResourceIndex.Food:
				return SceneSingleton<LootManager>.Instance.m_oFoodItem;
			case (int)eResourceIndex.Booze:
				return SceneSingleton<LootManager>.Instance.m_oBoozeItem;
			case (int)eResourceIndex.Wood:
				return SceneSingleton<LootManager>.Instance.m_oWoodItem;
			case (int)eResourceIndex.Herbs:
				return SceneSingleton<LootManager>.Instance.m_oHerbsItem;
			case (int)eResourceIndex.Scrap:
				return SceneSingleton<LootManager>.Instance.m_oScrapItem;
		}
		return null;
	}

	private ItemVisual initializeResource(Item _oItem, int _iQuantity, Store _oStore)
	{
		Item oItem = Utils.clone(_oItem, m_oItemsParent);
		// The template is chosen per cloned item, and its root must carry a StoreItemVisual.
		StoreItemVisual oVisual = Utils.clone(SceneSingleton<GameplayManager>.Instance.getItemVisualStoreTemplate(oItem), m_oItemsParent).GetComponent<StoreItemVisual>();

		oVisual.initialize(oItem, _iQuantity);
		oVisual.setStoreItem(true);

		if(_iQuantity == 0)
		{
			HOCUtils.playHOCEvents(oVisual.m_oOnEmpty);
		}

		oVisual.m_oCursorTarget.m_iPriority = -4;

		return oVisual;
	}
}
