/*
 * Behaviour that, on activation, runs the campfire's skill-phase initialisation and then
 * immediately changes to the serialized transition state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitCampfireSkills : Behavior
{
    [SerializeField] private State m_oTransitionTo = null;

    #region State
    public override void activate()
    {
        base.activate();
        SceneSingleton<Campfire>.Instance.initCampfireSkillPhase();
        this.m_oTransitionTo.changeToMe();
    }
    #endregion
}
