/*
 * Describes one serializable target-filter rule for a skill: an eSkillTargetFilter kind, an
 * m_bExcept flag, and a set of optional parameters of which only some apply to a given kind. The
 * private is*Visible and isReferenced checks map the current kind to its parameter, for example
 * HEALTH_BELOW to m_fValue and MAX_OR_EQUAL_SIZE to m_iMaxSize. Constructors set only the kind,
 * the flag and the value, so every other field keeps its default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SkillTargetFilter
{
    public eSkillTargetFilter m_eFilter;
    /// <summary>
    /// SkillTargetFilterList.hasFilter skips entries with this flag set, but getFilter still
    /// returns them.
    /// </summary>
    public bool m_bExcept;
    public bool m_bImmuneOrHasStatus;
    public float m_fValue;
    /// <summary>
    /// Both lists start empty rather than null, so callers can iterate them without a null check.
    /// </summary>
    public List<eStatus> m_aeStatus = new List<eStatus>();
    public List<eZoneType> m_aeZones = new List<eZoneType>();
    public int m_iMaxSize;
    public ElementSource m_oElementSource;
    public ResourceCount m_oResource;
    public string m_sTarget;
    public GameEntity m_oReference;


    public SkillTargetFilter() { }

    public SkillTargetFilter(eSkillTargetFilter _eFilter)
    {
        m_eFilter = _eFilter;
    }

    public SkillTargetFilter(eSkillTargetFilter _eFilter, bool _bExclou)
    {
        m_eFilter = _eFilter;
        m_bExcept = _bExclou;
    }
    /// <summary>
    /// The value only matters for HEALTH_BELOW, the one kind isValueVisible accepts.
    /// </summary>
    public SkillTargetFilter(eSkillTargetFilter _eFilter, bool _bExclou, float _fValue)
    {
        m_eFilter = _eFilter;
        m_bExcept = _bExclou;
        m_fValue = _fValue;
    }

    bool isValueVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.HEALTH_BELOW:
                return true;

            default:
                return false;
        }
    }

    bool isSizeVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.MAX_OR_EQUAL_SIZE:
                return true;

            default:
                return false;
        }
    }

    bool isSourceVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.SOURCE:
                return true;

            default:
                return false;
        }
    }

    bool isResourceVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.HAS_RESOURCES:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Two kinds share the status list: STATUS and HAS_STACK both return true here.
    /// </summary>
    bool isStatusVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.STATUS:
            case eSkillTargetFilter.HAS_STACK:
                return true;

            default:
                return false;
        }
    }

    bool isZoneVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.ZONE:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// SKILL_TARGET and COLLIDED both use m_sTarget; every other kind returns false.
    /// </summary>
    bool isTargetStringVisible()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.SKILL_TARGET:
            case eSkillTargetFilter.COLLIDED:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Returns true only for REFERENCE.
    /// </summary>
    bool isReferenced()
    {
        switch (m_eFilter)
        {
            case eSkillTargetFilter.REFERENCE:
                return true;

            default:
                return false;
        }
    }
}
