/*
 * Holds its sequence each update until the ManagementUI team screen is no longer active and
 * enabled, then advances.
 */
using UnityEngine;

public class WaitForTeamScreenClosed : SequentialBehavior
{
    #region Main Methods
    public override void update()
    {
        base.update();

        if (!SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.isActiveAndEnabled)
        {
            toNextState();
        }
    }
    #endregion
}
