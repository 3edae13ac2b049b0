/*
 * When activated, it uses up the hub's one-shot cinematic flag. If the flag is set, it clears it
 * and activates the cinematics object; otherwise it changes straight to the next state.
 */
using UnityEngine;

public class PlayXanderTowerCinematics : Behavior
{
    [SerializeField] private HubScreenState m_oHubScreen;
    [SerializeField] private State m_oCinematicsState;
    [SerializeField] private State m_oNextState;

    public override void activate()
    {
        base.activate();
        
        if (m_oHubScreen.TransitionToCinematicStateOnActivate)
        {
            m_oHubScreen.TransitionToCinematicStateOnActivate = false;
            m_oCinematicsState.gameObject.SetActive(true);
        }
        else
        {
            m_oNextState.changeToMe();
        }
    }
}
