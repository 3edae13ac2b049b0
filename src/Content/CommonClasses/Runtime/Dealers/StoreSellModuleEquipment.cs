/*
 * Sell screen variant that lists the run's non-basic items instead of resources, filling a pool of
 * slots that each pair an item card with an empty placeholder. resetScreen rebuilds the pool with
 * 18 empty slots, then initializeGenericItems fills them in order with equipment or items whose
 * showItem is true, leaving the rest as placeholders.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class StoreSellModuleEquipment : StoreSellModule
{	
	private List<ItemVisualEmptyAndEquipment> m_aoItemButtons = new List<ItemVisualEmptyAndEquipment>();
	public ItemVisualEmptyAndEquipment m_oItemInventoryButton;

	protected override void initializeGenericItems(Store _oStore)
	{
		int iChild = 0;
		List<Item> aoItemsList = GameCommon.CurrentRun.getNonBasicItems();
		for(int i = 0; i < aoItemsList.Count; i++)
		{
			Item oItemInventory = aoItemsList[i];
			if(oItemInventory is Equipment || oItemInventory.showItem())
			{
				showItem(oItemInventory, iChild);
				// Counts only shown items, so filled slots stay contiguous.
				iChild++;
			}
		}
	}

	void showItem(Item _oItem, int _iChild)
	{
		// The index grows by one at a time, so adding six slots whenever it reaches the pool size
		// always covers it.
		if(m_aoItemButtons.Count <= _iChild)
		{
			spawnItemTemplates(6);
		}
		StoreItemVisual oStoreVisual = m_aoItemButtons[_iChild].m_oItemVisual as StoreItemVisual;
		oStoreVisual.initialize(_oItem);
		oStoreVisual.setStoreItem(true);
		PartyCharacterData oPCD = GameCommon.CurrentRun.getItemEquipper(_oItem);
		if(oPCD != null)
		{
			oStoreVisual.showIconEquipped(oPCD.EntityPrefab, oPCD);
		}
		else
		{
			oStoreVisual.showIconEquipped(null, null);
		}
		oStoreVisual.updateNewIcon();
		oStoreVisual.gameObject.SetActive(true);
		m_aoItemButtons[_iChild].m_oItemVisualEmpty.gameObject.SetActive(false);
	}

	protected override void resetScreen()
	{
		base.resetScreen();
		m_aoItemButtons.Clear();
		spawnItemTemplates(18);
	}

	void spawnItemTemplates(int _iTimes)
	{
		for(int i = 0; i < _iTimes; i++)
		{
			ItemVisualEmptyAndEquipment oItem = Utils.clone(m_oItemInventoryButton, m_oItemsParent, true, m_oItemsParent);
			oItem.m_oItemVisual.gameObject.SetActive(false);
			oItem.m_oItemVisualEmpty.gameObject.SetActive(true);
			m_aoItemButtons.Add(oItem);
		}
	}
}
