/*
 * A grid cell for an Item. A null item switches the toggle Off, while a real item switches it On
 * and initializes the item visual. setInvisible enters a separate configured State.
 */
using UnityEngine;

public class ItemGridCellComponent : ToggleComponent, IGridCell<Item>
{
    [SerializeField]
    private State m_oInvisibleState;

    [SerializeField]
    private ItemVisual m_oItemVisual;

    public void setup(Item _oItem)
    {
        if (_oItem == null)
        {
            setState(ToggleState.Off);
            return;
        }

        setState(ToggleState.On);
        m_oItemVisual.initialize(_oItem);
    }

    public void setInvisible()
    {
        m_oInvisibleState.changeToMe();
    }  

}
