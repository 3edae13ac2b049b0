/*
 * When activated, it initialises the formation, shows the portraits stripe and resources module,
 * which hub deactivation hides again, and refreshes the UI texts and the visibility of strands of
 * time.
 */
using UnityEngine;

public class InitGarden : Behavior
{
    [SerializeField] private FormationComponent m_oFormation;
    
    public override void activate()
    {
        base.activate();

        m_oFormation.initFormation();
        
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oPortraitsResourcesStripe, true);
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oResourcesModule, true);
        
        SceneSingleton<ManagementUI>.Instance.updateTexts();
        SceneSingleton<ManagementUI>.Instance.checkStrandsOfTimeVisibility();
    }
}
