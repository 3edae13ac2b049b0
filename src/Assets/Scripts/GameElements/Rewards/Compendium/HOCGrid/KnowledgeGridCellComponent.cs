/*
 * A grid cell for knowledge data. It shows its cell object and sets up the knowledge element when
 * data is given, and hides the cell object for null data or on setInvisible.
 */
using TMPro;
using UnityEngine;

public class KnowledgeGridCellComponent : MonoBehaviour, IGridCell<CompendiumKnowledgeElementSetupData>
{
    [SerializeField]
    private GameObject m_oCellObject;

    [SerializeField]
    private CompendiumKnowledgeElement m_oKnowledgeElement;

    public void setup(CompendiumKnowledgeElementSetupData _oKnowledgeData)
    {
        // GridUtils passes null to cells with no element, so empty cells are hidden here rather
        // than shown blank.
        if(_oKnowledgeData == null)
        {
            setInvisible();
            return;
        }
        GameUtils.setActive(m_oCellObject,true);
        m_oKnowledgeElement.setup(_oKnowledgeData);
    }

    public void setInvisible()
    {
        GameUtils.setActive(m_oCellObject, false);
    }
}
