/*
 * A grid cell for a tip string. It shows its cell object and sets up the tip visual for a
 * non-empty description, and hides the cell object otherwise or on setInvisible.
 */
using TMPro;
using UnityEngine;

public class TipGridCellComponent : MonoBehaviour, IGridCell<string>
{
    [SerializeField]
    private GameObject m_oCellObject;

    [SerializeField]
    private CompendiumEnemyTipVisualComponent m_oTipElement;

    public void setup(string _oDescription)
    {
        // Null or empty descriptions, including the nulls GridUtils passes to unused cells, are
        // treated as empty cells and hidden.
        if (Utils.isNullOrEmpty(_oDescription))
        {
            setInvisible();
            return;
        }
        GameUtils.setActive(m_oCellObject, true);
        m_oTipElement.setup(_oDescription);
    }

    public void setInvisible()
    {
        GameUtils.setActive(m_oCellObject, false);
    }
}
