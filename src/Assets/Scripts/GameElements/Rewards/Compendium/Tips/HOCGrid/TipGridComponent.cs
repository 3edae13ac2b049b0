/*
 * Fills tip cells with description strings. It passes the list's Count as the visible count, so
 * cells past the last tip are made invisible.
 */
using System.Collections.Generic;
using UnityEngine;

public class TipGridComponent : MonoBehaviour
{
    [SerializeField]
    private TipGridCellComponent[] m_aoCells;

    public void setup(List<string> _aoTips)
    {
        GridUtils.setupCells<TipGridCellComponent, string>(m_aoCells, _aoTips, _aoTips.Count);
    }


}
