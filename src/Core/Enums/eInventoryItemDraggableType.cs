/// <summary>
/// Three draggable inventory item kinds, valued zero through two.
/// </summary>
public enum eInventoryItemDraggableType
{
    Equipped,
    Inventory,
    NonEquipment
}
