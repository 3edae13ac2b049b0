/*
 * Behaviour that brackets the campfire skill phase. Activation shows the resources panel and its
 * parent, shows the time module and checks strands-of-time visibility before the phase starts.
 * Deactivation ends the phase.
 */
using UnityEngine;

public class StartCampfireSkills : Behavior
{
    #region State
    public override void activate()
    {
        base.activate();
        /*Show*/ SceneSingleton<ManagementUI>.Instance.m_oResourcesModule.transform.parent.gameObject.SetActive(true);
        /*Show*/ SceneSingleton<ManagementUI>.Instance.m_oResourcesModule.SetActive(true);
        /*Show*/ SceneSingleton<ManagementUI>.Instance.m_oTimeModule.SetActive(true);
        SceneSingleton<ManagementUI>.Instance.checkStrandsOfTimeVisibility();
        SceneSingleton<Campfire>.Instance.startCampfireSkillPhase();
    }

    public override void deactivate()
    {
        base.deactivate();
        SceneSingleton<Campfire>.Instance.endCampfireSkillsPhase();
    }
    #endregion
}
