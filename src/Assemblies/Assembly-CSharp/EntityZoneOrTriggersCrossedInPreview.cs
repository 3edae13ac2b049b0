/*
 * Records one thing an entity crosses during a preview, which is either a step trigger or a zone
 * with its contact flag.
 */
using System;

[Serializable]
public class EntityZoneOrTriggersCrossedInPreview
{
    public bool m_bOnContact;
    public StepTrigger m_oTrigger;
    public Zone m_oZone;
    /// <summary>
    /// Each constructor fills only trigger or zone, leaving the other null.
    /// </summary>
    public EntityZoneOrTriggersCrossedInPreview(StepTrigger _oT) { m_oTrigger = _oT; }
    public EntityZoneOrTriggersCrossedInPreview(Zone _oZ, bool _bContacted) { m_oZone = _oZ; m_bOnContact = _bContacted; }
}
