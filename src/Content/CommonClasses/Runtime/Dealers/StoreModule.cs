/*
 * Fills a store with item visuals. Each initialize destroys the previous visuals, picks a random
 * slot count and a random number of discounts, and asks the spawners in order for an item. It
 * clones the store template for each item under m_oItemsParent and discounts the first visuals
 * created. The virtual update and service checks default to no work: service ended, nothing
 * ongoing.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

[System.Serializable]
public class StoreModule : MonoBehaviour
{
	public Vector2 m_vSlots;
	public Transform m_oItemsParent;
	public List<ItemSpawner> m_aoItemSpawners = new List<ItemSpawner>();
	private List<StoreItemVisual> m_aoUsedItemVisuals = new List<StoreItemVisual>();	
	public Vector2Int m_vNumberOfDiscountedTotal;

	public List<StoreItemVisual> UsedItemVisuals
	{
		get { return m_aoUsedItemVisuals; }
	}

	public virtual void initialize(float _fDiscount)
	{
		// Old visuals are destroyed before the list is cleared below, so re-initializing does not
		// leave earlier items in the scene.
		foreach(StoreItemVisual oItem in m_aoUsedItemVisuals)
		{
			Utils.destroy(oItem.gameObject);
		}

		int iNumberOfDiscounted = RandomUtils.rangeInt("NODE", m_vNumberOfDiscountedTotal.x, m_vNumberOfDiscountedTotal.y, "[StoreModule] Select number of discounted items");

		int iNumberOfSlots = RandomUtils.rangeInt(m_vSlots, "NODE", "[StoreModule] Select number of slots");
		m_aoUsedItemVisuals.Clear();
		// The shared used-item record is reset before any spawner picks for this store.
		ItemSpawner.cleanUsedItems();
		for(int i = 0; i < iNumberOfSlots; i++)
		{
			Item oItem = m_aoItemSpawners[i].getItem();
			// An empty slot gets no visual and does not use up a discount.
			if(oItem != null)
			{
				StoreItemVisual oVisual = Utils.clone(SceneSingleton<GameplayManager>.Instance.getItemVisualStoreTemplate(oItem), m_oItemsParent).GetComponent<StoreItemVisual>();
				m_aoUsedItemVisuals.Add(oVisual);
				oVisual.initialize(oItem, m_aoItemSpawners[i].getQuantity());
				
				oVisual.setStoreItem(false);
				// Discounts go to the first visuals created; with 2 discounts and 4 filled slots,
				// slots 0 and 1 are discounted.
				if(iNumberOfDiscounted > 0)
				{
					iNumberOfDiscounted--;
					oVisual.applyStoreDiscount(_fDiscount);
				}
			}
		}
	}

	virtual public void update()
	{
	}

	virtual public bool isServiceEnded()
	{
		return true;
	}

	virtual public bool isServiceOnGoing()
	{
		return false;
	}
}
