/*
 * A knowledge entry made of an icon, a title, description texts and a serialized Condition that
 * decides completion. Completion is checked by initializing the condition with the entity's
 * GameObject, or null, and asking whether it is met. Reward text comes from EntityKnowledgeEffect
 * components on child objects, which are fetched each time they are needed. The first word of the
 * title names the rank.
 */
using System;
using System.Collections.Generic;

using RiftAnalytics;

using UnityEngine;

[Serializable]
public class EntityKnowledge : MonoBehaviour
{
    [SerializeField] private Sprite m_oIcon;

    [SerializeField] private string m_sTitle;

    [SerializeField] private string m_sConditionDrescription;
    [SerializeField] private string m_sRewardDescription;

    [SerializeReference] private Condition m_oCondition;

    public string KnowledgeLevelString
    {
        get
        {
            // Example: "Expert Hunter" gives "Expert", and a title with no space is returned
            // whole.
            ReadOnlySpan<char> sTitle = m_sTitle.AsSpan();
            int iSpace = sTitle.IndexOf(' ');
            return (iSpace == -1 ? sTitle : sTitle.Slice(0, iSpace)).ToString();
        }
    }

    public eKnowledge KnowledgeLevel
    {
        get
        {
            string sLevel = KnowledgeLevelString;
            // A first word that is none of the four ranks yields null, and .Value then throws
            // InvalidOperationException.
            return (sLevel switch
            {
                "Apprentice" => eKnowledge.Apprentice,
                "Proficient" => eKnowledge.Proficient,
                "Expert" => eKnowledge.Expert,
                "Master" => eKnowledge.Master,
                _ => (eKnowledge?)null,
            })!.Value;
        }
    }

    public virtual EntityKnowledge deserialize(string _sRawData)
    {
        return JSONSerializationManager.deserialize<EntityKnowledge>(_sRawData);
    }

    public virtual string serialize()
    {
        return JSONSerializationManager.serialize(this, false);
    }

    public bool isCompleted(GameEntity _oEntity = null)
    {
        // initialize runs on every call, so each check binds the condition to the given entity.
        m_oCondition.initialize(_oEntity == null ? null : _oEntity.gameObject);
        return m_oCondition.isMet();
    }

    public Sprite Icon
    {
        get { return m_oIcon; }
    }

    public string ConditionDescription
    {
        get { return m_sConditionDrescription; }
    }

    public string getDescription(GameEntity _oEntity)
    {
        string sResponse = m_sRewardDescription + " ";

        foreach (EntityKnowledgeEffect oEffect in Effects)
        {
            sResponse += oEffect.getDescription(_oEntity) + "\n";
        }

        // Strips every trailing newline left by the loop, so the text doesn't end with the last
        // effect's line break.
        for (; sResponse.Length > 0 && sResponse[^1] == '\n'; sResponse = sResponse.Remove(sResponse.Length - 1, 1))
        {
        }

        return sResponse;
    }

    private EntityKnowledgeEffect[] Effects
    {
        get { return GetComponentsInChildren<EntityKnowledgeEffect>(); }
    }

    public string Title
    {
        get { return this.m_sTitle; }
    }

    public Condition Condition
    {
        get { return this.m_oCondition; }
    }

    /// <summary>
    /// The base class grants nothing; EntityKnowledgeCombat overrides this to run its child
    /// effects.
    /// </summary>
    public virtual void applyReward(GameEntity _oEntity = null)
    {
    }
}
