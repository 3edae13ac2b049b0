/*
 * Fills its skill cells through GridUtils.setupCells. Cells without a reward get null, and cells
 * at or beyond the visible count are made invisible.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillGridComponent : MonoBehaviour
{
    [SerializeField]
    private SkillGridCellComponent[] m_aoCells;

    public void setup(System.Collections.Generic.List<ILevelUpReward> _aoSkills, int _iVisibleCellsCount)
    {
        GridUtils.setupCells<SkillGridCellComponent, ILevelUpReward>(m_aoCells, _aoSkills, _iVisibleCellsCount);
    }


}
