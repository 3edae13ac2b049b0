/*
 * A grid cell for a level-up reward. A null reward switches the toggle Off, while a real one
 * switches it On and initializes the skill visual. setInvisible enters a separate configured
 * State.
 */
using UnityEngine;

public class SkillGridCellComponent : ToggleComponent, IGridCell<ILevelUpReward>
{
    [SerializeField]
    private State m_oInvisibleState;

    [SerializeField]
    private SkillVisual m_oSkillVisual;

    public void setup(ILevelUpReward _oSkill)
    {
        if (_oSkill == null)
        {
            setState(ToggleState.Off);
            return;
        }

        setState(ToggleState.On);
        m_oSkillVisual.initializeReward(_oSkill);
    }

    public void setInvisible()
    {
        m_oInvisibleState.changeToMe();
    }  

}
