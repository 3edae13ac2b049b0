/*
 * Knowledge tied to the player side or to enemies, and optionally to one entity matched by ID.
 * Applying it runs every child effect on the given entity.
 */
using RiftAnalytics;

using UnityEngine;

public enum eApplyOn
{
    Player = 0,
    Enemies,

    Count,
    None
}

[System.Serializable]
public class EntityKnowledgeCombat : EntityKnowledge
{
    public GameEntity m_oEntity;

    public eApplyOn m_eApplyOn;

    public override EntityKnowledge deserialize(string _sRawData)
    {
        return JSONSerializationManager.deserialize<EntityKnowledgeCombat>(_sRawData);
    }

    public override void applyReward(GameEntity _oEntity = null)
    {
        // With no specific entity set, the reward applies to whatever entity is passed.
        if (m_oEntity != null && m_oEntity.ID != _oEntity.ID)
            return;

        EntityKnowledgeEffect[] aoApplyRewards = gameObject.GetComponentsInChildren<EntityKnowledgeEffect>();
        for (int i = 0; i < aoApplyRewards.Length; ++i)
            aoApplyRewards[i].applyReward(_oEntity);
    }
    public bool isFromEntity(GameEntity _oEntity, bool _bIsAlly)
    {
        // Count and None match neither side, so entries set to them never qualify.
        return (((_bIsAlly && m_eApplyOn == eApplyOn.Player) || (!_bIsAlly && m_eApplyOn == eApplyOn.Enemies)) &&
                    (m_oEntity == null || m_oEntity.ID == _oEntity.ID));

    }
}
