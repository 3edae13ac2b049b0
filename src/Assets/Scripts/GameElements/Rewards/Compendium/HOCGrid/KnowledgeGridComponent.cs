/*
 * Fills its knowledge cells through GridUtils.setupCells. Cells without data get null, and cells
 * at or beyond the visible count are made invisible.
 */
using UnityEngine;

public class KnowledgeGridComponent : MonoBehaviour
{
    [SerializeField]
    private KnowledgeGridCellComponent[] m_aoCells;

    public void setup(System.Collections.Generic.List<CompendiumKnowledgeElementSetupData> _aoKnowledgeData, int _iVisibleCellsCount)
    {
        GridUtils.setupCells<KnowledgeGridCellComponent, CompendiumKnowledgeElementSetupData>(m_aoCells, _aoKnowledgeData, _iVisibleCellsCount);
    }

}
