/*
 * Offers the listed scene adventurers as recruitable loot. activate fills a Loot with copies built
 * from the recruit item prefab and shows it. update finishes once the dialogue loot screen is
 * closed.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DialogueRecruitFromScene : Behavior
{
    public List<GameEntity> m_lAdventurers = new List<GameEntity>();

    public override void activate()
    {
        Loot oAdventurerLoot = new Loot();
        for (int i = 0; i < m_lAdventurers.Count; i++)
        {
            Adventurer oAdventurer = GameObject.Instantiate(SceneSingleton<LootManager>.Instance.m_oRecruitItem);

            oAdventurer.copyFromScene(m_lAdventurers[i]);

            oAdventurerLoot.addItem(oAdventurer);
        }

        SceneSingleton<DialogueManager>.Instance.showLoot(oAdventurerLoot);

        base.activate();
    }

    public override void update()
    {
        base.update();

        // Finishes on the first update in which the dialogue manager reports that no loot dialogue
        // is open.
        if (!SceneSingleton<DialogueManager>.Instance.m_bInDialogueLoot)
        {            
            m_bFinished = true;
        }
    }
}
