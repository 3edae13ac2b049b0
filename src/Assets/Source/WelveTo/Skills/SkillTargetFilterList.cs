/*
 * Wraps an ordered list of SkillTargetFilter entries and looks them up by kind, scanning from the
 * front so the first matching entry wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SkillTargetFilterList
{
    public List<SkillTargetFilter> m_aoFilters = new List<SkillTargetFilter>();

    public SkillTargetFilterList() { }

    /// <summary>
    /// Replaces the initialized list with a capacity-one list holding oFilter, which is stored even
    /// when null.
    /// </summary>
    public SkillTargetFilterList(SkillTargetFilter oFilter) { m_aoFilters = new List<SkillTargetFilter>(1) { oFilter }; }

    public SkillTargetFilterList(eSkillTargetFilter oFilter) { m_aoFilters.Add(new SkillTargetFilter(oFilter)); }

    /// <summary>
    /// Returns the first entry of the kind even if its m_bExcept is set; returns null when none
    /// match.
    /// </summary>
    public SkillTargetFilter getFilter(eSkillTargetFilter _eFilter)
    {
        for (int i = 0; i < m_aoFilters.Count; i++)
        {
            if (m_aoFilters[i].m_eFilter == _eFilter)
            {
                return m_aoFilters[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Skips excepted entries, so a list holding only an excepted HEALTH_BELOW gives a non-null
    /// getFilter result but false here.
    /// </summary>
    public bool hasFilter(eSkillTargetFilter _eFilter)
    {
        for (int i = 0; i < m_aoFilters.Count; i++)
        {
            if (m_aoFilters[i].m_eFilter == _eFilter && m_aoFilters[i].m_bExcept == false)
            {
                return true;
            }
        }
        return false;
    }
}
