/*
 * Handles the step after an inventory item is clicked on the team screen: equipping or unequipping
 * it for the selected character. On activate, a gamepad user gets an immediate toggle and the
 * state leaves at once. A mouse user instead stays in this state, with hover events disabled on
 * the item and its equipment slot, until a second click or a drag. Most exits go through
 * m_oTransitionTo, and a drag of an inventory item switches to m_oEquipmentDragState. On
 * deactivate, the mouse path restores the hover events, and every path clears the screen's clicked
 * item.
 */
using UnityEngine;

public class UpdateInventoryEquipAction : State
{
	[SerializeField]
	private TeamScreenNS m_oTeamScreen;
	[SerializeField]
	private State m_oTransitionTo;
	[SerializeField]
	private State m_oEquipmentDragState;

	/// <summary>
	/// Set on activate from the inventory screen's clicked item; null means nothing was clicked,
	/// and the state leaves at once.
	/// </summary>
	private ItemVisual m_oItemVisual;

	[SerializeField]
	private UpdateTeamScreenInventory m_oInventoryScreen;

	public override void activate(bool _bActivateChildren = true)
	{
		base.activate(_bActivateChildren);

		m_oItemVisual = m_oInventoryScreen.getClickedItem();

		if (m_oItemVisual == null)
		{
			m_oTransitionTo.changeToMe();
			return;
		}

		if (RewiredManager.USING_GAMEPAD)
		{
			// Read before autoSelectCharacter can change the selection, so the toggle follows the
			// character selected on entry: if it wore the item, the item ends up unequipped;
			// otherwise it goes to whoever is selected after any switch.
			bool bWasEquipped = m_oTeamScreen.getSelectedGameEntity().m_oCharacter.hasItemEquipped(m_oItemVisual.m_oItem);

			if (!m_oTeamScreen.getSelectedGameEntity().m_oCharacter.canEquip(m_oItemVisual.m_oItem))
			{
				// If the selected character can't equip the item, the first team member who can is
				// selected instead; with none, the state leaves without changes.
				if (!autoSelectCharacter())
				{
					m_oTransitionTo.changeToMe();
					return;
				}
			}

			// First strips the item from whichever team member wears it, so equipping below
			// doesn't leave it on a second character.
			unequipItem();
			if (!bWasEquipped)
			{
				m_oTeamScreen.getSelectedGameEntity().m_oCharacter.equipItem(m_oItemVisual.m_oItem);
				m_oItemVisual.showIconEquipped(m_oTeamScreen.getSelectedGameEntity(), m_oTeamScreen.getSelectedGameEntity().m_oCharacter);
			}
			else
			{
				m_oItemVisual.hideIconEquipped();
			}
			// Refreshes the personal inventory, the formation entities and their layers, so the
			// change shows before leaving.
			m_oTeamScreen.updatePersonalInventory();
			GameUtils.updateEntities(m_oTeamScreen.FormationComponent.EntitiesInFormation);
			m_oTeamScreen.FormationComponent.updateCharacterLayers();
			m_oTransitionTo.changeToMe();
		}
		else
		{
			// Mouse path: ensures a character able to equip the item is selected, then stays here
			// waiting for a target click.
			if (!checkCharacterSelection())
			{
				m_oTransitionTo.changeToMe();
				return;
			}

			// Enter and exit timed events on the item and its matching slot are switched off while
			// the choice is pending; deactivate switches them back on.
			setOnMouseExitTimedEventsTo(m_oItemVisual.m_oCursorTarget, false);
			CursorTarget oEquipmentTarget = m_oTeamScreen.getEquipmentVisual(m_oItemVisual.m_oItem.m_iType).m_oCursorTarget;
			setOnMouseExitTimedEventsTo(oEquipmentTarget, false);
		}
	}

	public override void deactivate()
	{
		base.deactivate();

		// Only the mouse path disabled these events, so only it restores them.
		if (!RewiredManager.USING_GAMEPAD && m_oItemVisual != null)
		{
			enableOnMouseExitEvents();
			checkIfMouseOver();
		}
		// Cleared on every exit, so the next activation doesn't reuse a stale click.
		m_oInventoryScreen.m_oClickedItem = null;
	}

	public override void update()
	{
		base.update();

		updateGoBackInput();

		var inventoryDraggable = (SceneSingleton<CursorManager>.Instance.TargetBeingDragged as InventoryItemDraggable);
		if (inventoryDraggable != null && inventoryDraggable.Type == eInventoryItemDraggableType.Inventory && inventoryDraggable.canBeDragged())
		{
			m_oEquipmentDragState.changeToMe();
		}

		updateClickingState();
	}

	private bool isClicking()
	{
		// During an active tutorial outside the campfire, clicks and targets come from the
		// tutorial manager rather than the cursor.
		if (SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene() && !SceneSingleton<Campfire>.Instance.isInCampfire())
		{
			return SceneSingleton<TutorialManager>.Instance.IsClicking;
		}
		return SceneSingleton<CursorManager>.Instance.IsClicking;
	}

	private ItemVisual getItemVisualClicked()
	{
		if (SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene() && !SceneSingleton<Campfire>.Instance.isInCampfire())
		{
			return TutorialManager.TargetCurrent.GetComponent<ItemVisual>();
		}
		return CursorManager.TargetClicked.GetComponent<ItemVisual>();
	}

	private void updateClickingState()
	{
		if (!isClicking())
		{
			return;
		}

		ItemVisual oItemVisual = getItemVisualClicked();

		// A click on nothing, or on a non-equipment item, cancels; a visual with no item (an empty
		// slot) passes through.
		if (oItemVisual == null || (oItemVisual.m_oItem != null && !oItemVisual.m_oItem.isEquipment()))
		{
			m_oTransitionTo.changeToMe();
			return;
		}


		InventoryItemDraggable oInventoryDraggable = oItemVisual.GetComponent<InventoryItemDraggable>();

		// Clicking the same item instance again is ignored, and the state keeps waiting.
		if (oInventoryDraggable.ItemVisual.m_oItem != null && m_oItemVisual.m_oItem.InstanceID == oInventoryDraggable.ItemVisual.m_oItem.InstanceID)
		{
			return;
		}

		// Equips only on an equipped slot of the same item type, or on an empty equipped slot when
		// the pending item is an artifact. For example, a pending artifact dropped on an empty
		// equipped slot gives bUnequip true and bEquippingArtifact true, so it is equipped; any
		// other click leaves without changes.
		bool bUnequip = oInventoryDraggable.Type == eInventoryItemDraggableType.Equipped;
		bool bSameType = oItemVisual.m_oItem != null && oItemVisual.m_oItem.m_iType == m_oItemVisual.m_oItem.m_iType;
		bool bEquippingArtifact = m_oItemVisual.m_oItem.m_iType == emItem.Artifact && oItemVisual.m_oItem == null;


		if (bUnequip && (bSameType || bEquippingArtifact))
		{
			// The clicked slot is shown and initialized with the pending item, so it displays the
			// item once it is equipped.
			oItemVisual.m_oDefaultFrame.enabled = true;
			oItemVisual.m_oImage.enabled = true;
			oItemVisual.initialize(m_oItemVisual.m_oItem);

			unequipItem();

			m_oTeamScreen.getSelectedGameEntity().m_oCharacter.equipItem(m_oItemVisual.m_oItem);
			m_oItemVisual.showIconEquipped(m_oTeamScreen.getSelectedGameEntity(), m_oTeamScreen.getSelectedGameEntity().m_oCharacter);

			GameUtils.updateEntities(m_oTeamScreen.FormationComponent.EntitiesInFormation);
			m_oTeamScreen.FormationComponent.updateCharacterLayers();
			m_oTransitionTo.changeToMe();
			return;
		}
		else
		{
			m_oTransitionTo.changeToMe();
		}
	}

	/// <summary>
	/// Stops at the first team member wearing the item and clears that member's whole slot of the
	/// item's type; returns whether one was found.
	/// </summary>
	private bool unequipItem()
	{
		if (m_oItemVisual.m_oItem == null)
		{
			return false;
		}

		foreach (GameEntity oGameEntity in m_oTeamScreen.GameEntities)
		{
			if (oGameEntity.m_oCharacter.hasItemEquipped(m_oItemVisual.m_oItem))
			{
				oGameEntity.m_oCharacter.unEquipType(m_oItemVisual.m_oItem.m_iType);
				return true;
			}
		}

		return false;
	}

	private bool checkCharacterSelection()
	{
		if (m_oTeamScreen.getSelectedGameEntity().m_oCharacter.canEquip(m_oItemVisual.m_oItem))
		{
			return true;
		}
		
		if (autoSelectCharacter())
		{
			// After a switch, rechecks whether the dragged target may still be dragged and
			// highlights the item for the new character.
			updateForNewCharacterSelected();
			return true;
		}

		return false;
	}

	private void enableOnMouseExitEvents()
	{
		setOnMouseExitTimedEventsTo(m_oItemVisual.m_oCursorTarget, true);
		// Once the events are live again, an exit is sent to both targets; checkIfMouseOver then
		// re-enters the one still under the cursor.
		m_oItemVisual.m_oCursorTarget.onMouseExit();

		CursorTarget oEquipmentTarget = m_oTeamScreen.getEquipmentVisual(m_oItemVisual.m_oItem.m_iType).m_oCursorTarget;
		setOnMouseExitTimedEventsTo(oEquipmentTarget, true);
		oEquipmentTarget.onMouseExit();
	}

	private void checkIfMouseOver()
	{
		CursorTarget oCursorTarget = SceneSingleton<CursorManager>.Instance.checkAndGetTarget();
		CursorTarget oVisualCursorTarget = m_oItemVisual.GetComponent<CursorTarget>();
		if (oCursorTarget == oVisualCursorTarget)
		{
			oVisualCursorTarget.onMouseEnter();
		}

		oVisualCursorTarget = m_oTeamScreen.getEquipmentVisual(m_oItemVisual.m_oItem.m_iType).m_oCursorTarget;
		if (oCursorTarget == oVisualCursorTarget)
		{
			oVisualCursorTarget.onMouseEnter();
		}
	}

	private void disableOnMouseExitEvents()
	{
		setOnMouseExitTimedEventsTo(m_oItemVisual.m_oCursorTarget, false);
		m_oItemVisual.m_oCursorTarget.onMouseEnter();

		CursorTarget oEquipmentTarget = m_oTeamScreen.getEquipmentVisual(m_oItemVisual.m_oItem.m_iType).m_oCursorTarget;
		setOnMouseExitTimedEventsTo(oEquipmentTarget, false);
		oEquipmentTarget.onMouseEnter();
	}

	private void setOnMouseExitTimedEventsTo(CursorTarget _oTarget, bool _bValue)
	{
		// Applies the same enabled value to every TimedEvent on both the exit and enter objects of
		// the target.
		TimedEvent[] aoTimedEvents = _oTarget.m_oOnCursorExit.GetComponents<TimedEvent>();
		foreach (TimedEvent oEvent in aoTimedEvents)
		{
			oEvent.enabled = _bValue;
		}

		aoTimedEvents = _oTarget.m_oOnCursorEnter.GetComponents<TimedEvent>();
		foreach (TimedEvent oEvent in aoTimedEvents)
		{
			oEvent.enabled = _bValue;
		}
	}

	private void updateForNewCharacterSelected()
	{
		var draggable = (SceneSingleton<CursorManager>.Instance.TargetBeingDragged as InventoryItemDraggable);
		if (draggable != null)
		{
			draggable.checkIfCanBeDragged();
		}
		m_oTeamScreen.highlightOnOffItem(m_oItemVisual.m_oItem, true);
	}

	private bool autoSelectCharacter()
	{
		GameEntity oCharacter = null;

		// Takes the first member in GameEntities order that can equip the item and selects it as
		// the big character; returns false when none can.
		foreach (GameEntity oGameEntity in m_oTeamScreen.GameEntities)
		{
			if (oGameEntity.m_oCharacter.canEquip(m_oItemVisual.m_oItem))
			{
				oCharacter = oGameEntity;
				break;
			}
		}

		if (oCharacter != null)
		{
			m_oTeamScreen.selectBigCharacter(oCharacter, true);
		}

		return (oCharacter != null);
	}

	private void updateGoBackInput()
	{
		// The cancel action from any player leaves the state.
		if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UICancel"))
		{
            m_oTransitionTo.changeToMe();
		}
	}
}
