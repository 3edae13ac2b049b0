/*
 * Gathers EntityKnowledge components under a parent, inactive ones included, and keeps the combat
 * kind that matches a side and entity.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class EntityKnowledgeController
{
    private EntityKnowledge[] m_aoKnowledge;
    [SerializeField] private GameObject m_oParent;

    public void init()
    {
        m_aoKnowledge = m_oParent.GetComponentsInChildren<EntityKnowledge>(true);
    }

    public EntityKnowledge[] getEntityKnowledge(GameEntity _oEntity, bool _bIsAlly)
    {
        // Re-scans on every query, so callers don't need to call init first, and knowledge added
        // under the parent later is found.
        init();
        
        List<EntityKnowledge> aoValidKnowledge = new();
        for (int i = 0; i < m_aoKnowledge.Length; ++i)
        {
            EntityKnowledgeCombat oKnowledge = m_aoKnowledge[i] as EntityKnowledgeCombat;
            // Non-combat knowledge has no side or entity to match, so it is skipped.
            if (oKnowledge == null) continue;

            if (oKnowledge.isFromEntity(_oEntity, _bIsAlly))
                aoValidKnowledge.Add(oKnowledge);
        }

        return aoValidKnowledge.ToArray();
    }
}
