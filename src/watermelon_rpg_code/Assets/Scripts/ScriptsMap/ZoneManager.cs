/*
 * Keeps a scene-wide list of Zone objects and answers questions about it, passing each actual test
 * to the Zone itself. prepareZones must run first: the list starts empty, and prepareZones fills
 * it with every Zone in the scene and turns off tall-grass colliders on vegetation zones. Most
 * entity-based methods call getZonesFromEntity first, which keeps the zones whose
 * isAffectedByContactAndInside accepts the entity. They then forward a status check, propagation
 * or removal to each of those zones.
 */
using System.Collections.Generic;

using UnityEngine;

public class ZoneManager : SceneSingleton<ZoneManager>
{
    public List<Zone> m_aoZones = new List<Zone>();

    [Header("Propagation")]

    public float m_fMaxPropagationDistance = 1.0f;

    public float m_fMaxPropagationSpeed = 1.0f;

    public float m_fSecondsOfCreatingBehaviour = 1.0f;

    public ZoneVegetationBehaviour m_oZoneVegetationBehaviourPrefab;

    public float m_fSecondsForRemovingFireFX = 0.0f;

    [Header("Vegetation")]

    public float m_fPercentageIgnitedForShowingFireFX = 0.7f;

    public void prepareZones()
    {
        // Replaces any earlier list. FindObjectsSortMode.None leaves the order unspecified, so the
        // order of every loop below is not fixed from one run to the next.
        m_aoZones = Utils.toList(FindObjectsByType<Zone>(FindObjectsSortMode.None));
        // This has to follow the refill, because setTallGrassCollider only walks m_aoZones.
        setTallGrassCollider(false);
    }
    public void checkEntities()
    {
        for (int i = 0; i < m_aoZones.Count; ++i)
            m_aoZones[i].checkEntities();
    }
    /// <summary>
    /// Returns false as soon as a zone holding the entity has the same status kind with a duration
    /// at least the entity's remaining turns. For example, with 2 turns left, a zone duration of 3
    /// gives false; a zone duration of 1 passes and the loop goes on. With no zones, or no match,
    /// it returns true.
    /// </summary>
    public bool isEntityInAZoneWithThisStatusAndCanDecreaseTurns(GameEntity _oEntity, ImpassStatus _oStatus)
    {
        List<Zone> aoZones = getZonesFromEntity(_oEntity);
        ImpassStatus oOtherStatus = null;

        for (int i = 0; i < aoZones.Count; ++i)
        {
            oOtherStatus = aoZones[i].getAffectedStatusIfAny(_oEntity, _oStatus.m_eStatus);
            if (oOtherStatus != null && _oStatus.m_iCurrentDuration <= oOtherStatus.m_iDuration)
                return false;
        }

        return true;
    }
    public List<Zone> getZonesFromEntity(GameEntity _oEntity)
    {
        List<Zone> aoZones = new List<Zone>();
        for (int i = 0; i < m_aoZones.Count; ++i)
        {
            if (m_aoZones[i].isAffectedByContactAndInside(_oEntity))
                aoZones.Add(m_aoZones[i]);
        }
        return aoZones;
    }

    /// <summary>
    /// Unlike getZonesFromEntity, this uses the zone's contact-or-inside test and passes the
    /// caller's flag through unchanged.
    /// </summary>
    public List<Zone> getZonesFromEntityByContactOrInside(GameEntity _oEntity, bool _bContactOrInside)
    {
        List<Zone> aoZones = new List<Zone>();
        for (int i = 0; i < m_aoZones.Count; ++i)
        {
            if (m_aoZones[i].isAffectedByContactOrInside(_oEntity, _bContactOrInside))
                aoZones.Add(m_aoZones[i]);
        }
        return aoZones;
    }

    public List<Zone> getZonesFromCircle(Vector2 _vPos, float _fRadius)
    {
        List<Zone> aoZones = new List<Zone>();
        for (int i = 0; i < m_aoZones.Count; ++i)
        {
            // Checks zones by geometry only, not by entity, so it works for positions that no
            // entity occupies.
            if (m_aoZones[i].m_oShape.circleInsideShape(_vPos, _fRadius, false))
                aoZones.Add(m_aoZones[i]);
        }
        return aoZones;
    }
    /// <summary>
    /// Stops at the first zone of the requested type that holds the entity, and returns false when
    /// the entity is in no zone.
    /// </summary>
    public bool isEntityInZoneType(GameEntity _oEntity, eZoneType _eZoneType)
    {
        List<Zone> aoZones = getZonesFromEntity(_oEntity);

        for (int i = 0; i < aoZones.Count; ++i)
        {
            if (aoZones[i].m_eZoneType == _eZoneType)
                return true;
        }

        return false;
    }
    public void checkZonesPropagatingStatus(ImpassStatus _oS, GameEntity _oEntity, bool _bPreview)
    {
        List<Zone> aoZones = getZonesFromEntity(_oEntity);

        for (int i = 0; i < aoZones.Count; ++i)
            aoZones[i].checkStatusPropagating(_oS, _oEntity, _bPreview);
    }
    /// <summary>
    /// getZonesFromEntity returns a new list, so removing the entity from a zone cannot disturb
    /// this loop.
    /// </summary>
    public void removeEntityFromAllZones(GameEntity _oEntity)
    {
        List<Zone> aoZones = getZonesFromEntity(_oEntity);
        for (int i = 0; i < aoZones.Count; ++i)
            aoZones[i].removeEntityFromZone(_oEntity, false, true);
    }
    public void resetPreviewedZones()
    {
        for (int i = 0; i < m_aoZones.Count; ++i)
            m_aoZones[i].resetZonePreviews();
    }
    public void checkZonesPropagating(GameEntity _oEntity, bool _bPreview = false)
    {
        List<Zone> aoZones = getZonesFromEntity(_oEntity);
        for (int i = 0; i < aoZones.Count; ++i)
            aoZones[i].checkZonePropagatingOnContact(_oEntity, _bPreview);
    }
    public void checkZonePropagatingOnHit(Attack _oAttack, GameEntity _oEntity, bool _bPreview)
    {
        List<Zone> aoZones = getZonesFromEntity(_oEntity);
        for (int i = 0; i < aoZones.Count; ++i)
            aoZones[i].checkZonePropagatingOnHit(_oAttack, _oEntity, _bPreview);
    }
    /// <summary>
    /// Overload for attacks that hit a zone directly; no entity is involved, so null is passed in
    /// its place.
    /// </summary>
    public void checkZonePropagatingOnHit(Attack _oAttack, Zone _oEntity, bool _bPreview)
    {
        _oEntity.checkZonePropagatingOnHit(_oAttack, null, _bPreview);
    }
    /// <summary>
    /// Collects every zone whose state has moved away from Normal, such as ignited or burning
    /// vegetation.
    /// </summary>
    public List<Zone> getZonesWithDifferentStates()
    {
        List<Zone> aoZones = new();
        for (int i = 0; i < m_aoZones.Count; ++i)
            if (m_aoZones[i].m_eZoneState != eZoneState.Normal)
                aoZones.Add(m_aoZones[i]);
        return aoZones;
    }
    /// <summary>
    /// Scans all zones rather than only those found by getZonesFromEntity, and returns on the first
    /// match.
    /// </summary>
    public bool isAnyIDFromEntityInZone(string _sID, GameEntity _oEntity)
    {
        for (int i = 0; i < m_aoZones.Count; ++i)
        {
            if (m_aoZones[i].isEntityAndIDInZone(_sID, _oEntity))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only Vegetation zones are touched; zones of every other type are skipped.
    /// </summary>
    public void setTallGrassCollider(bool _bActive)
    {
        for (int i = 0; i < m_aoZones.Count; i++)
        {
            if (m_aoZones[i].m_eZoneType == eZoneType.Vegetation)
                m_aoZones[i].setTallGrassCollider(_bActive);
        }
    }
}
