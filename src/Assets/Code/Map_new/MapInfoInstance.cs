/*
 * A serializable pair linking an eMapInfo key to its MapInfo asset.
 */
using UnityEngine;


[System.Serializable]
struct MapInfoInstance
{
    [SerializeField] eMapInfo m_eType;
    [SerializeField] MapInfo m_oMapInfo;
    public eMapInfo Type => m_eType;
    public MapInfo MapInfo => m_oMapInfo;
}
