/*
 * MapInfo is an item describing a map node: its type, node IDs, scene name, grid position, icon
 * and an optional quest. MapInfoData is a serializable snapshot built from it, which keeps the
 * quest only as its ID and gives each snapshot a fresh GUID. isValid adds rules on top of the
 * stored flag. It rejects hidden nodes while the map manager reports the third part, and quest
 * nodes that have no quest ID.
 */
using System;
using UnityEngine;
public class MapInfo:Item
{ 
    public eMapInfo m_eType;

    /// <summary>
    /// These runtime fields are excluded from Unity serialization and are filled in at runtime.
    /// </summary>
    [System.NonSerialized]
    public int m_iNodeID;
    [System.NonSerialized]
    public int m_iPreviousNodeID;
    [System.NonSerialized]
    public string m_sSceneName;

    [SerializeField]
    public Sprite m_oIconMap;
    [System.NonSerialized]
    public Vector2Int m_vPosition;
    public QuestSO m_oQuestInfo;


    public string m_sMapPopUpTitle;


  
}
[System.Serializable]
public class MapInfoData
{
    public int m_iNodeID;
    public int m_iPreviousNodeID;
    public float m_fDuration;
    public eMapInfo m_eMapInfo;
    public string m_sAnimation;
    public bool m_bAlreadyObtained;
    /// <summary>
    /// The (-1,-1) default stays only when the constructor is not used; the constructor copies the
    /// node's position over it.
    /// </summary>
    public Vector2Int m_vNodePosition = new Vector2Int(-1,-1);
    public Vector2Int m_vNodePosition_1, m_vNodePosition_2;
    public bool m_bIsValid=false;
    public string m_sSceneName;
    public string m_sQuestID;

    public string m_sInstanceID;
    public string m_sItemID;

    public MapInfoData(MapInfo _oMapInfo, bool _bAlreadyObtained, bool _bIsValid, float _fDuration = 0.5f)
    {
        m_fDuration = _fDuration;
        m_sAnimation = "";
        m_iNodeID = _oMapInfo.m_iNodeID;
        m_iPreviousNodeID = _oMapInfo.m_iPreviousNodeID;
        m_eMapInfo = _oMapInfo.m_eType;
        m_bAlreadyObtained = _bAlreadyObtained;
        m_bIsValid = _bIsValid;
        m_vNodePosition = _oMapInfo.m_vPosition;
        m_sSceneName = _oMapInfo.m_sSceneName;
        // Without a quest the ID stays null, which makes isValid reject a node of type Quest.
        if (_oMapInfo.m_oQuestInfo != null)
            m_sQuestID = _oMapInfo.m_oQuestInfo.ID;
        // Each construction makes a new GUID, so two snapshots of the same MapInfo share m_sItemID
        // but have different instance IDs.
        m_sInstanceID = System.Guid.NewGuid().ToString();
        m_sItemID = _oMapInfo.ID;
    }

    public bool isValid()
    {
        if (!m_bIsValid)
            return false;

        if (m_eMapInfo == eMapInfo.HiddenNode && StateMachineSingleton<MapManager>.Instance.isThirdPart)
            return false;

        if (m_eMapInfo == eMapInfo.Quest && Utils.isNullOrEmpty(m_sQuestID))
            return false;

        return true;
    }
}
