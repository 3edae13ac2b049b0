using System;
using UnityEngine;

public static class GridUtils
{

    public static void setupCells<CellType, ElementType>(ReadOnlySpan<CellType> _aoCells,
        System.Collections.Generic.List<ElementType> _aoElements, int _iVisibleCellsCount)
        where ElementType : class
        where CellType : IGridCell<ElementType>
    {
        int iCellsCount = _aoCells.Length;

        int iElementsCount = _aoElements.Count;

        if (iCellsCount < iElementsCount)
        {
            Debug.LogWarning($"Too many elements to fit in the grid ({iElementsCount} elements vs {iCellsCount} cells)");
        }

        int iMinCount = Mathf.Min(iElementsCount, iCellsCount);
        //fill the cells with the elements
        int i;
        for (i = 0; i < iMinCount; i++)
        {
            CellType oCell = _aoCells[i];
            oCell.setup(_aoElements[i]);
        }

        //is the grid is not full fill the leftover cells with null
        foreach (CellType _oCell in _aoCells[iMinCount..])
        {
            _oCell.setup(null);
        }


        //now set invsibles the extra cell for empty visual effect
        var remain = _aoCells[Mathf.Min(_iVisibleCellsCount, iCellsCount)..];

        foreach (var item in remain)
        {
            item.setInvisible();
        }
    }
}
