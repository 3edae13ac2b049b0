/*
 * Team inventory sub-state used during a drag. It does nothing while the cursor is still dragging,
 * and on the first frame after the drag it always leaves for either equip-by-click or idle. It
 * shares the clicked item held by the parent UpdateTeamScreenInventory and reads the selected
 * character from the parent TeamScreenNS.
 */
using UnityEngine;

public class UpdateInventoryDragAction : Behavior
{
    [SerializeField]
    private State m_oIdleState;
    [SerializeField]
    private State m_oEquipmentByClickState;

    private UpdateTeamScreenInventory m_oUpdateInventoryState;
    private TeamScreenNS m_oTeamScreen;

    protected override void Awake()
    {
        base.Awake();
        m_oUpdateInventoryState = GetComponentInParent<UpdateTeamScreenInventory>(true);
        m_oTeamScreen = GetComponentInParent<TeamScreenNS>(true);

        // Awake runs once, so this resets the shared clicked item only when the object first
        // wakes, not each time the state is entered.
        m_oUpdateInventoryState.m_oClickedItem = null;
    }

    public override void update()
    {
        base.update();

        if (!SceneSingleton<CursorManager>.Instance.IsDragging)
        {
            // Runs before getClickedItem is read, so any change it makes to the clicked item is
            // seen below.
            m_oUpdateInventoryState.updateEquipmentClickedItem2();

            if (m_oUpdateInventoryState.getClickedItem() != null)
            {

                var inventoryItemDraggable = m_oUpdateInventoryState.getClickedItem().m_oCursorTarget.m_goSelectableTarget.GetComponent<InventoryItemDraggable>();
                var adventurer = m_oTeamScreen.getSelectedGameEntity().m_oCharacter;
                // A draggable item that the selected character has not equipped, can equip and
                // that has not moved is treated as a click and goes to equip-by-click.
                if (inventoryItemDraggable != null && !adventurer.hasItemEquipped(m_oUpdateInventoryState.getClickedItem().m_oItem) &&
                    adventurer.canEquip(m_oUpdateInventoryState.getClickedItem().m_oItem) &&
                    !inventoryItemDraggable.hasMoved())
                {
                    m_oEquipmentByClickState.changeToMe();
                    return;
                }

                // The && short-circuits, so hasItemEquipped runs only after
                // updateEquipmentClickedItem returns true and sees the item as that call leaves
                // it.
                if (m_oUpdateInventoryState.updateEquipmentClickedItem() && !m_oTeamScreen.getSelectedGameEntity().m_oCharacter.hasItemEquipped(m_oUpdateInventoryState.getClickedItem().m_oItem))
                {
                    m_oEquipmentByClickState.changeToMe();
                    return;
                }

                m_oIdleState.changeToMe();

                return;
            }
            
            // Same click check for the case with no clicked item; getClickedItem is read only
            // after updateEquipmentClickedItem succeeds.
            if (m_oUpdateInventoryState.updateEquipmentClickedItem() && !m_oTeamScreen.getSelectedGameEntity().m_oCharacter.hasItemEquipped(m_oUpdateInventoryState.getClickedItem().m_oItem))
            {
                m_oEquipmentByClickState.changeToMe();
                return;
            }

            m_oIdleState.changeToMe();
        }
	}
}
