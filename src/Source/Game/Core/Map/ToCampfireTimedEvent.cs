/*
 * Timed event that advances the time of day, then loads either the tutorial campfire scene or a
 * campfire scene picked for the current biome, and hides the camp button.
 */
using UnityEngine;
public class ToCampfireTimedEvent : TimedEvent
{
    public override void play()
    {
        base.play();
        SceneSingleton<GameplayManager>.Instance.advanceTimeOfDay(true);

        
        if (SceneSingleton<TutorialManager>.Instance.checkCampfireTutorial())
        {
            SceneSingleton<GameplayManager>.Instance.loadNode(SceneSingleton<TutorialManager>.Instance.m_sTutorialCampfire.SceneName);
        }
        else
        {
            
            // With no current node, the biome falls back to Fields. The chosen scene is saved to
            // run data before loading.
            eBiome eCampfireBiome = StateMachineSingleton<MapManager>.Instance.CurrentNode != null ? StateMachineSingleton<MapManager>.Instance.CurrentNode.m_eBiome : eBiome.Fields;
            
            string sScene = SceneSingleton<NodeInfoManager>.Instance.getCampfire(eCampfireBiome);
            DataManager.SaveDataRun.m_sCampfireScene = sScene;
            SceneSingleton<GameplayManager>.Instance.loadNode(sScene);
        }
        SceneSingleton<ManagementUI>.Instance.showCampButton(false);
    }
}
