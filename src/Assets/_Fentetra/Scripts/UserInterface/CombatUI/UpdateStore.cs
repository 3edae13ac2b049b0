/*
 * While active, lets the player open the team screen with the team button, which is enabled on
 * activation. On any frame without that click, it passes control to the parent Store's
 * updateStore.
 */
using UnityEngine;

public class UpdateStore : Behavior
{
    #region Variables
    private Store m_oStore;
    [SerializeField] private State m_oTeamscreenState;
    #endregion

    #region Main Methods
    public override void activate()
	{
		base.activate();
        // The search includes inactive parents and runs again on each activation.
        m_oStore = GetComponentInParent<Store>(true);
        SceneSingleton<ManagementUI>.Instance.m_oTeamButton.enable();
    }
    
    public override void update()
	{
		base.update();

        // The team click returns before updateStore, so the store does not also process that
        // frame.
        if (SceneSingleton<CursorManager>.Instance.isClicked(SceneSingleton<ManagementUI>.Instance.m_oTeamButton))
        {
            m_oTeamscreenState.changeToMe();
            return;
        }

        m_oStore.updateStore();
    }
    #endregion
}
