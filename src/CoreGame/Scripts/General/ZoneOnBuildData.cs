/*
 * Saves the child objects of a zone's visuals container so they can be rebuilt later. The
 * constructor records each child's reference and its local position, rotation and scale.
 * applyDataToEntity then makes a copy of each recorded object under the target zone's container
 * and restores those values. Both steps run only when the zone reports hasPrefabs().
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ZoneOnBuildData
{

    /// <summary>
    /// Holds one recorded child and the local transform it had when recorded, so a copy can be
    /// placed the same way under a new parent.
    /// </summary>
    [System.Serializable]
    public class VisualZoneCreator
    {
        public GameObject m_oObjectPrefab;
        public Vector3 m_vLocalPos;
        public Vector3 m_vLocalScale;
        public Quaternion m_oLocalRotation;
        public VisualZoneCreator(GameObject _oObjectPrefab, Zone _oZone)
        {
            m_oObjectPrefab = _oObjectPrefab;
            m_vLocalScale = _oObjectPrefab.transform.localScale;
            m_vLocalPos = _oObjectPrefab.transform.localPosition;
            m_oLocalRotation = _oObjectPrefab.transform.localRotation;
        }
    }

    public List<VisualZoneCreator> m_aoZonesVisuals = new();
    public bool m_bSaved;

    /// <summary>
    /// m_bSaved is set even when the zone has no prefabs, in which case the list stays empty.
    /// </summary>
    public ZoneOnBuildData(Zone oZone)
    {
        m_bSaved = true;
        if (oZone.hasPrefabs()) {
            for(int i = 0; i < oZone.m_oVisualsContainer.childCount; i++)
            {
                // The pattern match is only a type check, so the extra != null uses Unity's
                // overloaded comparison to skip children that have been destroyed.
                if (oZone.m_oVisualsContainer.GetChild(i).gameObject is GameObject o && o != null)
                {
                    m_aoZonesVisuals.Add(new VisualZoneCreator(o, oZone));
                }
            }
        }        
    }

    public void applyDataToEntity(Zone oZone)
    {
        if (oZone.hasPrefabs())
        {
            for (int i = 0; i < m_aoZonesVisuals.Count; i++)
            {
                // A recorded object that has been destroyed since saving compares equal to null in
                // Unity and is skipped, not instantiated.
                if (m_aoZonesVisuals[i].m_oObjectPrefab != null)
                {
                    var obj = Object.Instantiate(m_aoZonesVisuals[i].m_oObjectPrefab, oZone.m_oVisualsContainer);
                    // Instantiate with a parent keeps the prefab's world values, so local
                    // position, rotation and scale are set afterwards from the saved copy.
                    obj.transform.SetLocalPositionAndRotation(m_aoZonesVisuals[i].m_vLocalPos, m_aoZonesVisuals[i].m_oLocalRotation);
                    obj.transform.localScale = m_aoZonesVisuals[i].m_vLocalScale;
                }
            }
        }
    }
}
