/*
 * Hides the character, life display and markers of each entity resolved from the performer string.
 * Nothing is destroyed. A null or empty result only logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PlayVisualDestroy : SkillTimedEvent
{
    public string m_sPerformer = StaticReferences.SELF;
   
    public override void play()
    {
        base.play();
        List<GameEntity> aoPerformer = GameUtils.parseEntities(m_sPerformer, m_oSkill, m_oPerformer, m_oOwner);
        if (!Utils.isNullOrEmpty(aoPerformer))
        {
            for (int i = 0; i < aoPerformer.Count; i++)
            {
                aoPerformer[i].showCharacterAndLifeAndMarkers(false);
            }
        }
        else
            Deb.logWarning("PlayVisualDestroy in " + transform.name + " has no " + m_sPerformer + " available, ended before executing this?");
    }
}
