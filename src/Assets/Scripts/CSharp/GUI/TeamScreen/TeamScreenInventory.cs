/*
 * Drags item icons between the shared inventory grid and the selected character's equipment slots
 * on the team screen. At drag start the icon is validated for the selected character, records its
 * local position, cursor offset and sibling index, and is drawn on top. While dragging, an
 * Inventory-type icon moves to a drag layer, follows the cursor, and the other inventory icons
 * stop taking cursor input. On release, checkForContainerEnumerator finds the target under the
 * cursor and equips or unequips the item. The icon then snaps back to its recorded position, the
 * grid layout is re-enabled, and sibling order is restored. Non-Inventory draggables poll in
 * Update and play hover effects when a compatible dragged item overlaps them.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryItemDraggable : Draggable
{
	public bool hasMoved()
	{
		// The drop must differ from the start and be more than DISTANCE_TO_CONSIDERED_MOVED away;
		// onStartDrag sets the drop equal to the start, so this stays false until onEndDrag
		// records a real drop.
		return this.m_vInitialPosition != this.m_vDropPosition && Utils.distance(this.m_vInitialPosition, this.m_vDropPosition) > DISTANCE_TO_CONSIDERED_MOVED;
	}

	private void Start()
	{
		// The parent canvas's camera turns cursor screen coordinates into world positions in
		// onDrag and checkIfCanBeDragged.
		this.m_oCamera = base.GetComponentInParent<Canvas>(true).worldCamera;
		this.m_oVisual = base.GetComponent<InventoryItemVisual>();
		this.m_oTeamScreen = SceneSingleton<ManagementUI>.Instance.m_oTeamScreen;
		this.m_oInventoryScreen = SceneSingleton<ManagementUI>.Instance.m_oInventoryScreen;
		// This is the original parent, kept so onEndDrag can return an Inventory icon from the
		// drag layer.
		this.m_oParent = base.transform.parent;
	}

	private void OnEnable()
	{
		// Records the resting position that drags snap back to, and undoes any sibling reordering
		// left by an unfinished drag.
		this.m_vInitialPosition = base.transform.localPosition;
		if (this.m_iStartingSiblingIndex != -1)
		{
			this.returnToOriginalSortOrder();
		}
		if (this.m_oVisual != null)
		{
			HOCUtils.playHOCEvents(this.m_oVisual.OnResetMouseOverWithItem, false);
		}
	}

	protected override void OnDisable()
	{
		// onMouseExit is ignored while dragging, so the item highlight is cleared here when the
		// object is disabled mid-drag.
		if (this.m_bIsDragging && this.isItemEquipment())
		{
			this.highlightOnOffItem(false);
		}
		base.OnDisable();
	}

	private void Update()
	{
		if (this.m_eType == eInventoryItemDraggableType.Inventory)
		{
			return;
		}
		if (!SceneSingleton<CursorManager>.Instance.IsDragging)
		{
			return;
		}
		InventoryItemDraggable inventoryItemDraggable = SceneSingleton<CursorManager>.Instance.TargetBeingDragged as InventoryItemDraggable;
		if (inventoryItemDraggable == null || inventoryItemDraggable.m_eType == eInventoryItemDraggableType.NonEquipment)
		{
			return;
		}
		// The overlap test compares the two colliders' world x and y centres against half of this
		// object's collider size only. Example: with size (2,2), centres 0.8 apart in x and 0.5 in
		// y pass, since both are under 1.
		Vector2 vector = base.GetComponent<BoxCollider>().size;
		BoxCollider draggedCollider = inventoryItemDraggable.GetComponent<BoxCollider>();
		BoxCollider ownCollider = base.GetComponent<BoxCollider>();
		bool flag = Mathf.Abs(draggedCollider.center.x + draggedCollider.transform.position.x - (ownCollider.center.x + base.transform.position.x)) < vector.x * 0.5f;
		bool flag2 = Mathf.Abs(draggedCollider.center.y + draggedCollider.transform.position.y - (ownCollider.center.y + base.transform.position.y)) < vector.y * 0.5f;
		// m_bIsColliding makes the hover effect play once on entering and the reset play once on
		// leaving.
		if (flag && flag2 && !this.m_bIsColliding)
		{
			this.m_bIsColliding = true;
			// Highlights an empty slot only for an Artifact, or a filled slot whose item type
			// matches the dragged one. A mismatch still sets m_bIsColliding, so the reset plays on
			// leaving.
			if ((this.m_oVisual.m_oItem == null && inventoryItemDraggable.m_oVisual.m_oItem.m_iType == emItem.Artifact) || (this.m_oVisual.m_oItem != null && inventoryItemDraggable.m_oVisual.m_oItem.m_iType == this.m_oVisual.m_oItem.m_iType))
			{
				HOCUtils.playHOCEvents(this.m_oVisual.OnMouseOverWithItemEquip, false);
				return;
			}
		}
		else if (this.m_bIsColliding && (!flag || !flag2))
		{
			this.m_bIsColliding = false;
			HOCUtils.playHOCEvents(this.m_oVisual.OnResetMouseOverWithItem, false);
		}
	}

	public override void onDrag()
	{
		// Drags rejected by checkIfCanBeDragged at start are ignored until the next start.
		if (!this.m_bIsValidItemForSelectedChar)
		{
			return;
		}
		if (this.m_eType == eInventoryItemDraggableType.Inventory)
		{
			// The first child of the original parent is shown for the whole drag and hidden again
			// in onEndDrag.
			this.m_oParent.GetChild(0).gameObject.SetActive(true);
			base.transform.SetParent(SceneSingleton<ManagementUI>.Instance.m_oInventoryItemDraggedParent);
		}
		// Adding the start offset keeps the grab point under the cursor, and the z value is kept
		// so draw depth does not change.
		Vector3 vector = this.m_oCamera.ScreenToWorldPoint(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition()) + (Vector3)this.m_vOffSet;
		vector.z = base.transform.position.z;
		base.transform.position = vector;
		this.setInventoryItemsTo(false);
	}

	private void setInventoryItemsTo(bool _bIsEnable)
	{
		ItemVisual[] itemsVisuals = this.m_oInventoryScreen.getItemsVisuals();
		for (int i = 0; i < itemsVisuals.Length; i++)
		{
			ItemVisual itemVisual = itemsVisuals[i];
			if (!(itemVisual.m_oItem == null))
			{
				// Skips empty slots and, for Inventory drags, the dragged item's own icon, matched
				// by InstanceID.
				if (this.m_eType != eInventoryItemDraggableType.Inventory || itemVisual.m_oItem.InstanceID != this.m_oVisual.m_oItem.InstanceID)
				{
					if (_bIsEnable)
					{
						itemVisual.m_oCursorTarget.enable(false);
					}
					else
					{
						itemVisual.m_oCursorTarget.disable();
					}
				}
			}
		}
	}

	public override void onEndDrag()
	{
		if (!this.m_bIsValidItemForSelectedChar)
		{
			return;
		}
		if (this.m_eType == eInventoryItemDraggableType.Inventory)
		{
			this.m_oParent.GetChild(0).gameObject.SetActive(false);
			base.transform.SetParent(this.m_oParent);
		}
		// Own CursorTarget is switched off around the drop check and then on again.
		if (base.isActiveAndEnabled && this.m_iStartingSiblingIndex != -1)
		{
			this.returnToOriginalSortOrder();
			this.m_iStartingSiblingIndex = -1;
			MonoBehaviour monoBehaviour = base.GetComponent<CursorTarget>();
			monoBehaviour.enabled = false;
			this.checkForContainerEnumerator();
			monoBehaviour.enabled = true;
		}
		// The drop position is stored before snapping back, so hasMoved can still measure the
		// drag.
		this.m_vDropPosition = base.transform.localPosition;
		base.transform.localPosition = this.m_vInitialPosition;
		this.m_oInventoryScreen.ItemsGridLayout.enabled = true;
		this.setInventoryItemsTo(true);
	}

	public override void reset()
	{
		base.reset();
		if (base.isActiveAndEnabled && this.m_iStartingSiblingIndex != -1)
		{
			this.returnToOriginalSortOrder();
			this.m_iStartingSiblingIndex = -1;
		}
		if (this.m_bIsValidItemForSelectedChar)
		{
			base.transform.localPosition = this.m_vInitialPosition;
			this.setInventoryItemsTo(true);
			this.m_oInventoryScreen.ItemsGridLayout.enabled = true;
		}
	}

	public void checkForContainerEnumerator()
	{
		// Raises this target's priority to 100 for the lookup only and restores it right after.
		CursorTarget component = base.GetComponent<CursorTarget>();
		int priority = component.m_iPriority;
		component.m_iPriority = 100;
		CursorTarget cursorTarget = SceneSingleton<CursorManager>.Instance.checkAndGetTarget();
		component.m_iPriority = priority;
		if (cursorTarget == null)
		{
			return;
		}
		// Dropping an inventory item works only on the team slot whose type matches the item.
		if (this.m_eType == eInventoryItemDraggableType.Inventory)
		{
			InventoryItemVisual inventoryItemVisual = null;
			if (this.m_oVisual.m_oItem.m_iType == emItem.Weapon && cursorTarget == this.m_oTeamScreen.m_oWeapon.m_oCursorTarget)
			{
				inventoryItemVisual = this.m_oTeamScreen.m_oWeapon;
			}
			else if (this.m_oVisual.m_oItem.m_iType == emItem.Robes && cursorTarget == this.m_oTeamScreen.m_oRobes.m_oCursorTarget)
			{
				inventoryItemVisual = this.m_oTeamScreen.m_oRobes;
			}
			else if (this.m_oVisual.m_oItem.m_iType == emItem.Artifact && cursorTarget == this.m_oTeamScreen.m_oArtifact.m_oCursorTarget)
			{
				inventoryItemVisual = this.m_oTeamScreen.m_oArtifact;
			}
			if (!Utils.isNull(inventoryItemVisual))
			{
				HOCUtils.playHOCEvents(inventoryItemVisual.OnResetMouseOverWithItem, false);
				// Acts when the slot is empty or the selected character holds a different instance
				// of that type.
				if (inventoryItemVisual.m_oItem == null || this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.getEquipedItem(this.m_oVisual.m_oItem.m_iType).InstanceID != this.m_oVisual.m_oItem.InstanceID)
				{
					inventoryItemVisual.m_oDefaultFrame.enabled = true;
					inventoryItemVisual.m_oImage.enabled = true;
					inventoryItemVisual.initialize(this.m_oVisual.m_oItem, 1);
					// Clears the item from every party member first, then removes the equipped
					// mark from the previously equipped item's inventory icon before equipping, so
					// only one icon shows as equipped.
					this.unequipItem();
					Item equipedItem = this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.getEquipedItem(this.m_oVisual.m_oItem.m_iType);
					if (equipedItem != null)
					{
						inventoryItemVisual = this.m_oInventoryScreen.getItemVisual(equipedItem);
						if (inventoryItemVisual != null)
						{
							inventoryItemVisual.showIconEquipped(null, null);
						}
					}
					this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.equipItem(this.m_oVisual.m_oItem);
					this.m_oVisual.showIconEquipped(this.m_oTeamScreen.getSelectedGameEntity(), this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter);
					this.m_oTeamScreen.FormationComponent.updateCharacterLayers();
					this.m_oTeamScreen.CharacterInfoComponent.updateComponent();
					return;
				}
			}
		}
		else if (cursorTarget == this.m_oInventoryScreen.Target)
		{
			InventoryItemVisual inventoryItemVisual2 = null;
			Item item = null;
			// An item with an empty InstanceID is not unequipped; only the hover effect is reset.
			if (Utils.isNullOrEmpty(this.m_oVisual.m_oItem.InstanceID))
			{
				HOCUtils.playHOCEvents(this.m_oVisual.OnResetMouseOverWithItem, false);
				return;
			}
			if (this.m_oVisual.m_oItem.m_iType == emItem.Weapon)
			{
				inventoryItemVisual2 = this.m_oTeamScreen.m_oWeapon;
				item = this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.m_oInitialWeapon.Item;
			}
			else if (this.m_oVisual.m_oItem.m_iType == emItem.Robes)
			{
				inventoryItemVisual2 = this.m_oTeamScreen.m_oRobes;
				item = this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.m_oInitialRobes.Item;
			}
			else if (this.m_oVisual.m_oItem.m_iType == emItem.Artifact)
			{
				inventoryItemVisual2 = this.m_oTeamScreen.m_oArtifact;
				item = ((this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.m_oInitialArtifact != null) ? this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.m_oInitialArtifact.Item : null);
				// Artifacts may have no initial item, so the slot frame and image are hidden.
				inventoryItemVisual2.m_oDefaultFrame.enabled = false;
				inventoryItemVisual2.m_oImage.enabled = false;
			}
			// Basic equipment stays equipped, and for an artifact the hidden frame and image are
			// left as they are.
			if (inventoryItemVisual2.m_oItem.m_bBasicEquipment)
			{
				return;
			}
			HOCUtils.playHOCEvents(inventoryItemVisual2.OnResetMouseOverWithItem, false);
			ItemVisual itemVisual = this.m_oInventoryScreen.getItemVisual(this.m_oVisual.m_oItem);
			if (itemVisual != null)
			{
				itemVisual.showIconEquipped(null, null);
			}
			this.unequipItem();
			inventoryItemVisual2.initialize(item, 1);
			this.m_oVisual.showIconEquipped(null, null);
			this.m_oTeamScreen.FormationComponent.updateCharacterLayers();
			this.m_oTeamScreen.CharacterInfoComponent.updateComponent();
		}
	}

	private void unequipItem()
	{
		if (this.m_oVisual.m_oItem == null)
		{
			return;
		}
		// Checks all party characters and unequips this item's type from any character that has
		// this item equipped.
		PartyCharacterData[] array = DataManager.SaveDataRun.m_aoCharacters.ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			PartyCharacterData partyCharacterData = array[i];
			if (partyCharacterData.hasItemEquipped(this.m_oVisual.m_oItem))
			{
				partyCharacterData.unEquipType(this.m_oVisual.m_oItem.m_iType);
			}
		}
	}

	private void returnToOriginalSortOrder()
	{
		// Puts the item back at m_iStartingSiblingIndex, taking it to be the last child. Example:
		// [A,B,C,D,X] with index 2 becomes [C,D,X,A,B], then [C,D,A,B,X], then [A,B,X,C,D].
		Transform parent = base.transform.parent;
		int childCount = parent.childCount;
		Transform[] childs = Utils.getChilds<Transform>(parent);
		for (int i = 0; i < this.m_iStartingSiblingIndex; i++)
		{
			childs[i].SetAsLastSibling();
		}
		childs[childs.Length - 1].SetAsLastSibling();
		for (int j = this.m_iStartingSiblingIndex; j < childCount - 1; j++)
		{
			childs[j].SetAsLastSibling();
		}
	}

	public override void onStartDrag()
	{
		// Reset here so hasMoved reads false until onEndDrag stores the real drop.
		this.m_vDropPosition = this.m_vInitialPosition;
		this.checkIfCanBeDragged();
	}

	public bool canBeDragged()
	{
		// An item can be dragged if it is a NonEquipment-type item that is not basic equipment, or
		// if the selected character can equip it and does not already wear it.
		return !(this.m_oVisual.m_oItem == null) && ((this.m_eType == eInventoryItemDraggableType.NonEquipment && !this.m_oVisual.m_oItem.m_bBasicEquipment) || (this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.canEquip(this.m_oVisual.m_oItem) && !this.m_oTeamScreen.getSelectedGameEntity().m_oCharacter.hasItemEquipped(this.m_oVisual.m_oItem)));
	}

	public bool checkIfCanBeDragged()
	{
		// The stored result gates onDrag, onEndDrag and the snap-back in reset.
		this.m_bIsValidItemForSelectedChar = this.canBeDragged();
		if (!this.m_bIsValidItemForSelectedChar)
		{
			return false;
		}
		SceneSingleton<PopUpManager>.Instance.hidePopUp();
		this.m_vInitialPosition = base.transform.localPosition;
		Vector2 vector = this.m_oCamera.ScreenToWorldPoint(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition());
		this.m_vOffSet = (Vector2)base.transform.position - vector;
		// The -1 guard keeps the first recorded index if a previous drag never restored order.
		if (this.m_iStartingSiblingIndex == -1)
		{
			this.m_iStartingSiblingIndex = base.transform.GetSiblingIndex();
		}
		// Moving to last sibling draws the icon above its neighbours, and the grid layout is
		// turned off so it does not reposition the moved child.
		base.transform.SetAsLastSibling();
		this.m_oInventoryScreen.ItemsGridLayout.enabled = false;
		return true;
	}

	protected override void onMouseEnter()
	{
		base.onMouseEnter();
		// Hovering an equipment icon in the inventory highlights the matching item and every
		// character able to equip it.
		if (this.isItemEquipment() && this.m_eType == eInventoryItemDraggableType.Inventory)
		{
			this.highlightOnOffItem(true);
			this.highlightCharacter(true);
		}
	}

	private bool isItemEquipment()
	{
		return this.m_oVisual != null && this.m_oVisual.m_oItem != null && this.m_oVisual.m_oItem.isEquipment();
	}

	protected override void onMouseExit()
	{
		// While dragging, highlights are kept; OnDisable clears them if needed.
		if (this.m_bIsDragging)
		{
			return;
		}
		base.onMouseExit();
		if (this.isItemEquipment())
		{
			this.highlightOnOffItem(false);
			this.highlightCharacter(false);
		}
	}

	public void highlightCharacter(bool _bValue)
	{
		foreach (GameEntity gameEntity in this.m_oTeamScreen.GameEntities)
		{
			// Only characters that can equip the item get a forced marker or have it released.
			if (gameEntity.m_oCharacter.canEquip(this.m_oVisual.m_oItem))
			{
				if (_bValue)
				{
					gameEntity.m_oSelectable.forcePossibleMarker(true);
				}
				else
				{
					gameEntity.m_oSelectable.stopForcingMarkers();
				}
			}
		}
	}

	private void highlightOnOffItem(bool _Highlight)
	{
		// Non-Equipment items leave the team screen highlight as it is.
		Equipment equipment = this.m_oVisual.m_oItem as Equipment;
		if (equipment != null)
		{
			this.m_oTeamScreen.highlightOnOffItem(equipment, _Highlight);
		}
	}

	public eInventoryItemDraggableType Type
	{
		get
		{
			return this.m_eType;
		}
	}

	public ItemVisual ItemVisual
	{
		get
		{
			return this.m_oVisual;
		}
	}

	/// <summary>
	/// -1 means no sibling reordering is pending.
	/// </summary>
	private int m_iStartingSiblingIndex = -1;

	public const float DISTANCE_TO_CONSIDERED_MOVED = 0.5f;

	private Vector3 m_vInitialPosition;

	private Vector2 m_vOffSet;

	private Camera m_oCamera;

	private InventoryItemVisual m_oVisual;

	private Vector3 m_vDropPosition;

	/// <summary>
	/// Result of the last canBeDragged check, taken when a drag starts.
	/// </summary>
	private bool m_bIsValidItemForSelectedChar;

	[SerializeField]
	private eInventoryItemDraggableType m_eType;

	/// <summary>
	/// Whether a dragged item currently overlaps this slot, as judged in Update.
	/// </summary>
	private bool m_bIsColliding;

	private TeamScreenNS m_oTeamScreen;

	private UpdateTeamScreenInventory m_oInventoryScreen;

	private Transform m_oParent;
}
