/*
 * Holds one knowledge entry as seen for one entity, with every value read once in the constructor
 * for the compendium view to display.
 */
using UnityEngine;

public class CompendiumKnowledgeElementSetupData
{
    public bool m_bIsCompleted;
    public string m_sTitle;
    public string m_sConditionText;
    public string m_sRewardText;
    public Sprite m_oIconImage;
    public (float, float)? m_oCompletion;
    public EntityKnowledge m_oKnowledge;

    public CompendiumKnowledgeElementSetupData(GameEntity _oEntity, EntityKnowledge _oKnowledge)
    {
        m_oKnowledge = _oKnowledge;
        m_bIsCompleted = _oKnowledge.isCompleted(_oEntity);
        m_sTitle = _oKnowledge.Title;
        m_sConditionText = _oKnowledge.ConditionDescription;
        m_sRewardText = _oKnowledge.getDescription(_oEntity);
        m_oIconImage = _oKnowledge.Icon;
        // The pair is (1, 1) when the entry is completed and null otherwise, so no partial
        // progress is computed here.
        m_oCompletion = m_bIsCompleted ? (1f, 1f) : ((float, float)?)null;
    }
}
