/*
 * Keeps an entity's tagged parts and their visuals, counts parts sharing a tag, and removes one
 * chosen part, then refreshes the merged sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EParts : EComponent
{
    public List<EntityPart> m_aoParts = new List<EntityPart>();

    [Serializable]
    public class EntityPart
    {
        public string m_sPartTag;
        public GameObject m_oPartVisual;
    }

    /// <summary>
    /// True once _iTimes parts match; e.g. two matches with _iTimes 2 give true. Zero or negative
    /// _iTimes gives false.
    /// </summary>
    public bool hasAnyPart(string _sPartTag, int _iTimes = 1)
    {
        for (int i = 0; i < m_aoParts.Count; i++)
        {
            if (m_aoParts[i].m_sPartTag == _sPartTag)
            {
                _iTimes--;
                if (_iTimes == 0)
                    return true;
            }
        }
        return false;
    }

    public void removePartBy(string _sPartTag, int _iPart = 1)
    {
        for (int i = 0; i < m_aoParts.Count && _iPart > 0; i++)
        {
            if (m_aoParts[i].m_sPartTag == _sPartTag)
            {
                // Only the _iPart-th match (1-based) is removed; with _iPart 2 the first match
                // just counts down, the second is hidden and removed.
                if (_iPart == 1)
                {
                    m_aoParts[i].m_oPartVisual.SetActive(false);
                    m_aoParts.RemoveAt(i);
                    i--;
                }
                _iPart--;
            }
        }
        GameEntity.m_oVisual.updateMergedSprite();
    }
}
