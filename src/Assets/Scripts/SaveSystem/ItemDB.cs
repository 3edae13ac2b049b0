/*
 * Holds an item's ID and instance ID, copied from an Item as a serializable value.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public struct ItemDB {
    [SerializeField] string m_sID;
    [SerializeField] string m_sInstanceID;

    public ItemDB(Item _oItem) {
        m_sID = _oItem.ID;
        m_sInstanceID = _oItem.InstanceID;
    }

    public string ID { 
        get { return m_sID; }
    }

    public string InstanceID {
        get { return m_sInstanceID; }
    }
}
