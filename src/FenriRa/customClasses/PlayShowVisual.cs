/*
 * Shows or hides the whole character visual of each entity resolved from the performer string,
 * according to m_bShowOrHide. Entities without a visual are skipped. A null or empty result only
 * logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PlayShowVisual : SkillTimedEvent
{
    public string m_sPerformer = StaticReferences.SELF;
    public bool m_bShowOrHide;

    public override void play()
    {
        base.play();
        List<GameEntity> aoPerformers = GameUtils.parseEntities(m_sPerformer, m_oSkill, m_oPerformer, m_oOwner);
        if (!Utils.isNullOrEmpty(aoPerformers))
        {
            for (int i = 0; i < aoPerformers.Count; i++)
            {
                if (aoPerformers[i].m_oVisual == null)
                    continue;
                aoPerformers[i].m_oVisual.showOrHideAllCharacter(m_bShowOrHide);
            }
        }
        else
            Deb.logWarning("PlayShowCharacter in " + transform.name + " has no " + m_sPerformer + " available, ended before executing this?");
       
    }
   
}
