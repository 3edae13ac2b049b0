/*
 * Holds a source flag set and a use limit, so one source can be tested against another.
 */
using System;

[Serializable]
public class ElementSource
{
    public eSource m_eSource;
    public float m_fMaxUses = -1;
    /// <summary>
    /// True when every flag of _oE is also set here and, unless this limit is -1 (unlimited), _oE's
    /// max uses do not exceed it.
    /// </summary>
    public bool hasSourceAndUsesOf(ElementSource _oE)
        => m_eSource.HasFlag(_oE.m_eSource) && (m_fMaxUses == -1 || _oE.m_fMaxUses <= m_fMaxUses);
}
