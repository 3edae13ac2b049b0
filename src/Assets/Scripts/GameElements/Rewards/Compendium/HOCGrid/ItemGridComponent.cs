/*
 * Fills its configured cells through GridUtils.setupCells. Unused cells get null, and cells at or
 * beyond the visible count are made invisible.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGridComponent : MonoBehaviour
{
    [SerializeField]
    private ItemGridCellComponent[] m_aoCells;

    public void setup(System.Collections.Generic.List<Item> _aoItems, int _iVisibleCellsCount)
    {
        GridUtils.setupCells<ItemGridCellComponent, Item>(m_aoCells, _aoItems, _iVisibleCellsCount);
    }


}
