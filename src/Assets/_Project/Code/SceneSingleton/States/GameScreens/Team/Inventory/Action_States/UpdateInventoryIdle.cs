/*
 * Idle team inventory sub-state that routes input. A drag of an inventory item leads to the drag
 * state. A click on equipment the selected character lacks leads to the click state. A drag that
 * cannot proceed is ended, and other clicks go to updateNonEquipmentClicked on the shared parent
 * state.
 */
using UnityEngine;

public class UpdateInventoryIdle : Behavior
{
    [SerializeField]
    private State m_oEquipmentByDragState;
    [SerializeField]
    private State m_oEquipmentByClickState;

    private UpdateTeamScreenInventory m_oUpdateInventoryState;
    private TeamScreenNS m_oTeamScreen;

    protected override void Awake()
    {
        base.Awake();
        m_oUpdateInventoryState = GetComponentInParent<UpdateTeamScreenInventory>(true);
        m_oTeamScreen = GetComponentInParent<TeamScreenNS>(true);
    }

    public override void update()
    {
        base.update();

        if (SceneSingleton<CursorManager>.Instance.IsDragging)
        {
            var draggable = (SceneSingleton<CursorManager>.Instance.TargetBeingDragged as InventoryItemDraggable);
            if (draggable != null)
            {
                // A draggable that already reports canBeDragged enters the drag state without
                // selecting a character or highlighting anything.
                if (draggable.canBeDragged())
                {
                    m_oEquipmentByDragState.changeToMe();
                    return;
                }

                // An empty item slot is neither accepted nor ended, and click handling is skipped
                // this frame.
                if (draggable.ItemVisual.m_oItem == null)
                {
                    return;
                }

                // checkIfCanBeDragged runs only if a valid character was selected, because of the
                // && short-circuit.
                bool bCharacterCanEquip = m_oUpdateInventoryState.trySelectingAValidCharacter(draggable.ItemVisual);
                bool bAllOk = bCharacterCanEquip && draggable.checkIfCanBeDragged();

                if (bAllOk)
                {
                    m_oTeamScreen.highlightOnOffItem(draggable.ItemVisual.m_oItem, true);
                    draggable.highlightCharacter(true);
                    m_oEquipmentByDragState.changeToMe();
                    return;
                }

                // A rejected drag is ended at once, and the frame ends without click handling.
                draggable.endDrag();

                return;
            }
        }

        // Reached when nothing is dragged or when the dragged target is not an
        // InventoryItemDraggable.
        if (m_oUpdateInventoryState.updateEquipmentClickedItem() && !m_oTeamScreen.getSelectedGameEntity().m_oCharacter.hasItemEquipped(m_oUpdateInventoryState.getClickedItem().m_oItem))
        {
            m_oEquipmentByClickState.changeToMe();
            return;
        }

        m_oUpdateInventoryState.updateNonEquipmentClicked();
	}
}
