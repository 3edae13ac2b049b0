/*
 * Drives the team screen's inventory grid, filling a reusable pool of slot buttons under a parent
 * transform with the current run's non-basic items. It marks each item as available or unavailable
 * to the selected character and handles clicks on the slots. activate clears the clicked item,
 * rebuilds the grid and listens for GameEntitySelected so that availability is recomputed when the
 * selection changes. hideItems returns every slot to its empty look, and showItem fills slots by
 * index. m_aoItemVisuals holds only the visuals filled since the last hide, and lookups and
 * availability updates go through it.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

public class UpdateTeamScreenInventory : Behavior
{
	/// <summary>
	/// Matches by InstanceID against the visuals shown since the last hideItems, and returns null
	/// when the item is not shown.
	/// </summary>
	public InventoryItemVisual getItemVisual(Item _oItem)
	{
		for (int i = 0; i < this.m_aoItemVisuals.Count; i++)
		{
			InventoryItemVisual inventoryItemVisual = this.m_aoItemVisuals[i];
			if (inventoryItemVisual.m_oItem.InstanceID == _oItem.InstanceID)
			{
				return inventoryItemVisual;
			}
		}
		return null;
	}

	/// <summary>
	/// ToArray gives a new array, so callers can't change the internal list through it.
	/// </summary>
	public InventoryItemVisual[] getItemsVisuals()
	{
		return this.m_aoItemVisuals.ToArray();
	}

	public ItemVisual getClickedItem()
	{
		return this.m_oClickedItem;
	}

	public CustomGridLayoutGroup ItemsGridLayout
	{
		get
		{
			return this.m_oItemsGridLayout;
		}
	}

	public CursorTarget Target
	{
		get
		{
			return this.m_oInventoryTarget;
		}
	}

	/// <summary>
	/// Registers the slots already placed under m_oParent. A child without
	/// ItemVisualEmptyAndEquipment adds a null entry.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		for (int i = 0; i < this.m_oParent.childCount; i++)
		{
			this.m_aoItemButtons.Add(this.m_oParent.GetChild(i).gameObject.GetComponent<ItemVisualEmptyAndEquipment>());
		}
	}

	public override void activate()
	{
		base.activate();
		this.m_oClickedItem = null;
		this.updateItems();
		base.gameObject.SetActive(true);
		Singleton<EventManager>.Instance.StartListening("GameEntitySelected", new UnityAction(this.onSelectEntity));
	}

	private void onSelectEntity()
	{
		this.updateAvailableItems(this.m_oTeamScreen.getSelectedGameEntity());
	}

	public override void deactivate()
	{
		base.deactivate();
		this.exit();
	}

	/// <summary>
	/// setClickedItem(null) only clears the clicked item and returns before any item logic runs.
	/// </summary>
	private void exit()
	{
		this.hideItems();
		this.setClickedItem(null);
	}

	private void createItems()
	{
		// num counts only the items that are shown, so slots fill without gaps. With [Equipment,
		// hidden consumable, visible consumable], the items go to slots 0 and 1.
		int num = 0;
		List<Item> nonBasicItems = GameCommon.CurrentRun.getNonBasicItems();
		for (int i = 0; i < nonBasicItems.Count; i++)
		{
			Item item = nonBasicItems[i];
			// Equipment is always listed, and other items only when showItem() allows it.
			if (item is Equipment || item.showItem())
			{
				this.showItem(item, num);
				num++;
			}
		}
	}

	private void spawnItemTemplates(int _iTimes = 5)
	{
		for (int i = 0; i < _iTimes; i++)
		{
			this.m_aoItemButtons.Add(Utils.clone<ItemVisualEmptyAndEquipment>(this.m_oItemInventoryButton, this.m_oParent, true, this.m_oParent));
		}
	}

	/// <summary>
	/// Clears the list before destroying the children so that it holds no destroyed buttons, then
	/// creates 20 fresh templates.
	/// </summary>
	public void reset()
	{
		this.m_aoItemButtons.Clear();
		Utils.destroyChildren(this.m_oParent);
		this.spawnItemTemplates(20);
	}

	private void showItem(Item _oItem, int _iChild)
	{
		// createItems asks for indices in ascending order, so the index is at most the pool size
		// and one growth of five is enough.
		if (this.m_aoItemButtons.Count <= _iChild)
		{
			this.spawnItemTemplates(5);
		}
		ItemVisual oItemVisual = this.m_aoItemButtons[_iChild].m_oItemVisual;
		oItemVisual.initialize(_oItem, 1);
		oItemVisual.setFrameInInventory();
		this.m_aoItemVisuals.Add(oItemVisual.GetComponent<InventoryItemVisual>());
		// Clears the equipped icon when no one has the item equipped, so a reused slot never keeps
		// a previous owner's icon.
		PartyCharacterData itemEquipper = GameCommon.CurrentRun.getItemEquipper(_oItem);
		if (itemEquipper != null)
		{
			oItemVisual.showIconEquipped(itemEquipper.EntityPrefab, itemEquipper);
		}
		else
		{
			oItemVisual.showIconEquipped(null, null);
		}
		oItemVisual.gameObject.SetActive(true);
		this.m_aoItemButtons[_iChild].m_oItemVisualEmpty.gameObject.SetActive(false);
	}

	public void updateItems()
	{
		// hideItems also empties m_aoItemVisuals, so without it each refresh would add duplicate
		// entries.
		this.hideItems();
		this.createItems();
		GameEntity selectedGameEntity = this.m_oTeamScreen.getSelectedGameEntity();
		if (selectedGameEntity != null)
		{
			this.updateAvailableItems(selectedGameEntity);
		}
	}

	private void hideItems()
	{
		this.m_aoItemVisuals.Clear();
		using (List<ItemVisualEmptyAndEquipment>.Enumerator enumerator = this.m_aoItemButtons.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ItemVisualEmptyAndEquipment itemVisualEmptyAndEquipment = enumerator.Current;
				itemVisualEmptyAndEquipment.m_oItemVisual.gameObject.SetActive(false);
				itemVisualEmptyAndEquipment.m_oItemVisualEmpty.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Counts a release as a click only when the mouse-up target is the slot's own cursor target
	/// and its draggable is an inventory one that has not moved. This keeps a drag from being taken
	/// as a click. The first hit goes through setClickedItem and returns true.
	/// </summary>
	public bool updateNonEquipmentClicked()
	{
		CursorTarget targetMouseUp = CursorManager.getTargetMouseUp();
		for (int i = 0; i < this.m_aoItemButtons.Count; i++)
		{
			CursorTarget cursorTarget = this.m_aoItemButtons[i].m_oItemVisual.m_oCursorTarget;
			if (targetMouseUp == cursorTarget)
			{
				InventoryItemDraggable component = cursorTarget.m_goSelectableTarget.GetComponent<InventoryItemDraggable>();
				if (component.Type == eInventoryItemDraggableType.Inventory && !component.hasMoved())
				{
					this.setClickedItem(this.m_aoItemButtons[i].m_oItemVisual);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same click test, limited to slots holding equipment, and returns false at once when
	/// there is no mouse-up target. The hit becomes the clicked item and its owner is brought into
	/// selection.
	/// </summary>
	public bool updateEquipmentClickedItem()
	{
		CursorTarget targetMouseUp = CursorManager.getTargetMouseUp();
		if (targetMouseUp == null)
		{
			return false;
		}
		for (int i = 0; i < this.m_aoItemButtons.Count; i++)
		{
			ItemVisual oItemVisual = this.m_aoItemButtons[i].m_oItemVisual;
			// Skips empty slots. The next check then lets through only equipment.
			if (!(oItemVisual.m_oItem == null))
			{
				if (!(oItemVisual.m_oItem != null) || oItemVisual.m_oItem.isEquipment())
				{
					CursorTarget cursorTarget = oItemVisual.m_oCursorTarget;
					if (targetMouseUp == cursorTarget)
					{
						InventoryItemDraggable component = cursorTarget.m_goSelectableTarget.GetComponent<InventoryItemDraggable>();
						if (component.Type == eInventoryItemDraggableType.Inventory && !component.hasMoved())
						{
							this.m_oClickedItem = oItemVisual;
							return this.setEquipmentClickedToOwner(oItemVisual);
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Records the clicked slot with no further action and returns false in every case. When
	/// several slots match, the last one wins.
	/// </summary>
	public bool updateEquipmentClickedItem2()
	{
		CursorTarget targetMouseUp = CursorManager.getTargetMouseUp();
		for (int i = 0; i < this.m_aoItemButtons.Count; i++)
		{
			CursorTarget cursorTarget = this.m_aoItemButtons[i].m_oItemVisual.m_oCursorTarget;
			if (targetMouseUp == cursorTarget)
			{
				InventoryItemDraggable component = cursorTarget.m_goSelectableTarget.GetComponent<InventoryItemDraggable>();
				if (component.Type == eInventoryItemDraggableType.Inventory && !component.hasMoved())
				{
					this.m_oClickedItem = this.m_aoItemButtons[i].m_oItemVisual;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A null argument clears the selection. Otherwise dragging is disabled while a gamepad is in
	/// use, and the checks run in a fixed order. Unusable items show a message and stop, and
	/// targeted items become the clicked item and start target selection. Equipment caches are
	/// consumed and open a pick-three equipment offer. Any other item has no effect here.
	/// </summary>
	private void setClickedItem(ItemVisual _oItemVisual)
	{
		if (_oItemVisual == null)
		{
			this.m_oClickedItem = null;
			return;
		}
		if (_oItemVisual.GetComponent<Draggable>() != null)
		{
			_oItemVisual.GetComponent<Draggable>().enabled = !RewiredManager.USING_GAMEPAD;
		}
		if (!_oItemVisual.m_oItem.canBeUsed())
		{
			_oItemVisual.m_oItem.instantiateCannotUseMessage();
			return;
		}
		if (_oItemVisual.m_oItem.getSelectionTarget() != eSelectionTarget.NONE)
		{
			this.m_oClickedItem = _oItemVisual;
			Singleton<EventManager>.Instance.TriggerEvent("start_inventory_target_selection");
			return;
		}
		if (_oItemVisual.m_oItem.m_iType == emItem.EquipmentCache)
		{
			_oItemVisual.m_oItem.consume();
			// Rebuilds the grid after consuming so that the spent cache leaves it.
			this.updateItems();
			SceneSingleton<EquipmentManager>.Instance.showPick3Equipment(SceneSingleton<LootManager>.Instance.m_oEquipmentProbabilityTable);
		}
	}

	/// <summary>
	/// Finds the first team member wearing the item and selects that member unless it is already
	/// selected.
	/// </summary>
	public bool setEquipmentClickedToOwner(ItemVisual _oItemVisual)
	{
		bool result = false;
		foreach (GameEntity gameEntity in this.m_oTeamScreen.GameEntities)
		{
			if (gameEntity.m_oCharacter.hasItemEquipped(_oItemVisual.m_oItem))
			{
				if (this.m_oTeamScreen.getSelectedGameEntity() != gameEntity)
				{
					this.m_oTeamScreen.selectBigCharacter(gameEntity, false);
					result = true;
				}
				return true;
			}
		}
		return !result;
	}

	/// <summary>
	/// Returns false when anyone already wears the item. Otherwise it selects the first unselected
	/// member that can equip the item, and returns true only if such a member exists.
	/// </summary>
	public bool trySelectingAValidCharacter(ItemVisual _oItemVisual)
	{
		foreach (GameEntity gameEntity in this.m_oTeamScreen.GameEntities)
		{
			if (gameEntity.m_oCharacter.hasItemEquipped(_oItemVisual.m_oItem))
			{
				return false;
			}
		}
		foreach (GameEntity gameEntity2 in this.m_oTeamScreen.GameEntities)
		{
			if (this.m_oTeamScreen.getSelectedGameEntity() != gameEntity2 && gameEntity2.m_oCharacter.canEquip(_oItemVisual.m_oItem))
			{
				this.m_oTeamScreen.selectBigCharacter(gameEntity2, false);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Plays the available events for every non-equipment item and for equipment the character can
	/// equip, and the unavailable events for the rest. The character must be non-null whenever any
	/// shown item is equipment.
	/// </summary>
	public void updateAvailableItems(GameEntity _oSelectedCharacter)
	{
		using (List<InventoryItemVisual>.Enumerator enumerator = this.m_aoItemVisuals.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				InventoryItemVisual inventoryItemVisual = enumerator.Current;
				Item item = inventoryItemVisual.m_oItem;
				if (!item.isEquipment())
				{
					if (inventoryItemVisual != null)
					{
						HOCUtils.playHOCEvents(inventoryItemVisual.OnAvailableToCharacter, false);
					}
				}
				else if (_oSelectedCharacter.m_oCharacter.canEquip(item))
				{
					if (inventoryItemVisual != null)
					{
						HOCUtils.playHOCEvents(inventoryItemVisual.OnAvailableToCharacter, false);
					}
				}
				else if (inventoryItemVisual != null)
				{
					HOCUtils.playHOCEvents(inventoryItemVisual.OnUnavailableToCharacter, false);
				}
			}
		}
	}

	[SerializeField]
	private CustomGridLayoutGroup m_oItemsGridLayout;

	[SerializeField]
	private CursorTarget m_oInventoryTarget;

	/// <summary>
	/// Not serialized, so it starts null and is only set at runtime.
	/// </summary>
	[NonSerialized]
	public ItemVisual m_oClickedItem;

	[SerializeField]
	private State[] m_aoStatesThatAllowEquipmentClick;

	/// <summary>
	/// Template that spawnItemTemplates clones to grow the slot pool.
	/// </summary>
	public ItemVisualEmptyAndEquipment m_oItemInventoryButton;

	/// <summary>
	/// Parent of every slot. Awake reads its children and new clones are placed under it.
	/// </summary>
	public Transform m_oParent;

	/// <summary>
	/// Slot pool reused across refreshes, where each index matches the fill order used by showItem.
	/// </summary>
	private List<ItemVisualEmptyAndEquipment> m_aoItemButtons = new List<ItemVisualEmptyAndEquipment>();

	private List<InventoryItemVisual> m_aoItemVisuals = new List<InventoryItemVisual>();

	[SerializeField]
	private TeamScreenNS m_oTeamScreen;
}
