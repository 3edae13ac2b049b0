/*
 * Serializable save records for items, party characters, map info entries, end-of-run map bounds
 * and nodes, and named random generators. Most of them only copy fields from live objects.
 * ItemInstanceSave resolves its item through the ContentManager singleton each time it is read.
 * SavedMapInfo.loadMapInfo is the one load step: it rebuilds a MapInfoData from the MapManager's
 * entry for the saved type, restores the fields that type uses, and then either registers the
 * entry as spawned or queues it to be shown later. That step needs the MapManager singleton and
 * its nodes in place before it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemInstanceSave
{
    /// <summary>
    /// Separates copies of the same item, which share the content ID in m_sID.
    /// </summary>
    public string m_sInstanceID;
    public string m_sID;

    /// <summary>
    /// Both filled constructors keep only the content ID and instance ID; nothing else about the
    /// item is saved.
    /// </summary>
    public ItemInstanceSave(ItemData _oInstance)
    {
        m_sID = _oInstance.Item.ID;
        m_sInstanceID = _oInstance.InstanceID;
    }

    public ItemInstanceSave(Item _oItem)
    {
        m_sID = _oItem.ID;
        m_sInstanceID = _oItem.InstanceID;
    }
    public ItemInstanceSave() { }

    public Item Item
    {
        // Looked up on every read rather than stored, so the result depends on the content loaded
        // at that moment.
        get { return SceneSingleton<ContentManager>.Instance.getItem(m_sID); }
    }

    public string InstanceID
    {
        get { return m_sInstanceID; }
    }
}


[Serializable]
public class SavedCharacter
{
    //CHARACTER IDENTIFICATION
    public string m_sAdventurerClassName;
    public string m_sName;
    public float m_fXP;
    public int m_iCurrentLevel;
    public int m_iReachedLevel;
    public List<string> m_asLevelUpRewardsObtained = new List<string>();

    //CHARACTER STATS
    public float m_fLife;
    public float m_fMaxLife;
    public float m_fCorruption;

    //STATUS
    public int m_eStatusHunger;
    public int m_eStatusIllness;

    //CHARACTER INFO
    public string m_sIntansceID;
    public VisualEntity.SaveData m_oVisualSaveData;
    public ItemInstanceSave m_oWeapon;
    public ItemInstanceSave m_oRobe;
    public ItemInstanceSave m_oArtifact;

    public VisualEntity.SaveData m_oWeaponSaveData;
    public VisualEntity.SaveData m_oRobesSaveData;
    public VisualEntity.SaveData m_oArtifactSaveData;

    public List<float> m_vFormationPosition = new List<float>();
    public bool m_bFollower;
    public bool m_bIsFromInitialParty;
    public List<string> m_asInitialSkills = new List<string>();

    /// <summary>
    /// Private and not marked SerializeField, so Unity's serializer leaves it out of the saved
    /// data.
    /// </summary>
    private PartyCharacterData m_oCharacter;
}

[Serializable]
public class SavedMapInfo
{
    public eMapInfo m_eType;
    public int m_iNodeID;
    public int m_iPreviousNodeID;
    public bool m_bAlreadyObtained;
    public bool m_bIsValid;

    //hidden nodes
    public int m_vNodePositionX;
    public int m_vNodePositionY;
    public int m_vNodePosition_1X;
    public int m_vNodePosition_1Y;
    public int m_vNodePosition_2X;
    public int m_vNodePosition_2Y;

    public string m_sQuestID;
    public SavedMapInfo() { }

    /// <summary>
    /// Copies every saved field regardless of type; loadMapInfo later uses only the ones that
    /// matter for m_eType.
    /// </summary>
    public SavedMapInfo(MapInfoData _oMapInfo)
    {
        m_eType = _oMapInfo.m_eMapInfo;

        m_iNodeID = _oMapInfo.m_iNodeID;
        m_iPreviousNodeID = _oMapInfo.m_iPreviousNodeID;
        m_bAlreadyObtained = _oMapInfo.m_bAlreadyObtained;

        //hidden nodes
        m_vNodePositionX = _oMapInfo.m_vNodePosition.x;
        m_vNodePositionY = _oMapInfo.m_vNodePosition.y;
        m_vNodePosition_1X = _oMapInfo.m_vNodePosition_1.x;
        m_vNodePosition_1Y = _oMapInfo.m_vNodePosition_1.y;
        m_vNodePosition_2X = _oMapInfo.m_vNodePosition_2.x;
        m_vNodePosition_2Y = _oMapInfo.m_vNodePosition_2.y;
        m_bIsValid = _oMapInfo.m_bIsValid;
        m_sQuestID = _oMapInfo.m_sQuestID;
    }

    public void loadMapInfo()
    {
        // Starts from the controller's entry for the saved type with the saved obtained and valid
        // flags, so fields that are not restored below keep that entry's values.
        MapInfoData oMapInfo = new MapInfoData(
            StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfo(m_eType), m_bAlreadyObtained, m_bIsValid, 0.5f);

        // The quest ID is overwritten only when a non-empty one was saved.
        if (!Utils.isNullOrEmpty(m_sQuestID) == true)
        {
            oMapInfo.m_sQuestID = m_sQuestID;
        }

        // Campfire and Quest restore only the node ID; Shortcut and TreasureMap also restore the
        // previous node; HiddenNode restores the node and its three positions.
        if (m_eType == eMapInfo.Campfire || m_eType == eMapInfo.Quest)
        {
            oMapInfo.m_iNodeID = m_iNodeID;
        }
        else if (m_eType == eMapInfo.Shortcut || m_eType == eMapInfo.TreasureMap)
        {
            oMapInfo.m_iNodeID = m_iNodeID;
            oMapInfo.m_iPreviousNodeID = m_iPreviousNodeID;
        }
        else if (m_eType == eMapInfo.HiddenNode)
        {
            oMapInfo.m_iNodeID = m_iNodeID;
            oMapInfo.m_vNodePosition = new Vector2Int(m_vNodePositionX, m_vNodePositionY);
            oMapInfo.m_vNodePosition_1 = new Vector2Int(m_vNodePosition_1X, m_vNodePosition_1Y);
            oMapInfo.m_vNodePosition_2 = new Vector2Int(m_vNodePosition_2X, m_vNodePosition_2Y);
        }


        if (oMapInfo.m_bAlreadyObtained == true)
        {
            // For any type except HiddenNode, an obtained entry whose node no longer exists is
            // dropped without being registered.
            if (oMapInfo.m_eMapInfo != eMapInfo.HiddenNode)
            {
                if (StateMachineSingleton<MapManager>.Instance.getNode(oMapInfo.m_iNodeID) == null)
                {
                    return;
                }
            }

            // Shortcuts and treasure maps need both of their nodes; if either is missing, the
            // entry is dropped.
            if (oMapInfo.m_eMapInfo == eMapInfo.Shortcut || oMapInfo.m_eMapInfo == eMapInfo.TreasureMap)
            {
                if (StateMachineSingleton<MapManager>.Instance.getNode(oMapInfo.m_iNodeID) == null ||
                    StateMachineSingleton<MapManager>.Instance.getNode(oMapInfo.m_iPreviousNodeID) == null)
                {
                    return;
                }
            }

            //check position within the map
            if (oMapInfo.m_eMapInfo == eMapInfo.HiddenNode &&
                StateMachineSingleton<MapManager>.Instance.getNode(oMapInfo.m_iNodeID) == null &&
                oMapInfo.m_vNodePosition != Vector2.zero &&
                oMapInfo.m_vNodePosition != -Vector2.one)
            {
                // A hidden node with no existing node and a position other than zero or (-1,-1)
                // must lie inside the grid. With 5 columns, x = 5 is rejected and x = 4 is kept.
                if (oMapInfo.m_vNodePosition.x >= StateMachineSingleton<MapManager>.Instance.m_oGenerator.getColumns() ||
                    oMapInfo.m_vNodePosition.y >= StateMachineSingleton<MapManager>.Instance.m_oGenerator.getRows())
                {
                    return;
                }
            }


            // The entry is added first and then marked as spawned.
            StateMachineSingleton<MapManager>.Instance.MapInfoController.addMapInfoData(oMapInfo);
            StateMachineSingleton<MapManager>.Instance.MapInfoController.setMapInfoAsSpawned(oMapInfo);

            if (m_eType == eMapInfo.Campfire)
            {
                // Campfires are also marked active by the saved node ID.
                StateMachineSingleton<MapManager>.Instance.MapInfoController.setMapInfoNodeAsActive(m_iNodeID);
            }

            if (m_eType == eMapInfo.Campfire || m_eType == eMapInfo.HiddenNode || m_eType == eMapInfo.Quest)
            {
                // These types show their map info on the node; a Quest entry also turns its node
                // into a quest objective.
                MapNode oNode = StateMachineSingleton<MapManager>.Instance.getNode(oMapInfo.m_iNodeID);
                oNode.IsMapInfoVisible = true;
                if (m_eType == eMapInfo.Quest)
                {
                    oNode.MapNodeType = eMapNodeType.Quest_Objective;
                }

                if (m_eType == eMapInfo.HiddenNode)
                {
                    // If the index of the last map node is already in PassedNodes, that node's
                    // m_iIndexInMap is added to PassedNodes as well.
                    int iSkippedNodeIndex = StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1;
                    if (StateMachineSingleton<MapManager>.Instance.PassedNodes.Contains(iSkippedNodeIndex) == true)
                    {
                        oNode = StateMachineSingleton<MapManager>.Instance.MapNodes[StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1];
                        StateMachineSingleton<MapManager>.Instance.PassedNodes.Add(oNode.m_iIndexInMap);
                    }
                }
            }
        }
        else
        {
            // Entries not yet obtained skip every node check and are queued with the controller.
            StateMachineSingleton<MapManager>.Instance.MapInfoController.addMapInfoLeftToShow(oMapInfo);
        }

    }
}

[Serializable]
public class SavedEndRunMap
{
    public float m_fLimitLeft;
    public float m_fLimitRight;
    public float m_fLimitUp;
    public float m_fLimitDown;

    public SavedEndRunMap() { }

    public SavedEndRunMap(Map _oMap)
    {
        // Left and right limits keep the world x coordinate; up and down keep the world y
        // coordinate.
        m_fLimitLeft = _oMap.m_oLimitLeft.position.x;
        m_fLimitRight = _oMap.m_oLimitRight.position.x;
        m_fLimitUp = _oMap.m_oLimitUp.position.y;
        m_fLimitDown = _oMap.m_oLimitDown.position.y;
    }
}

[Serializable]
public class SavedEndRunMapNode
{
    public float m_fYCoordinate;
    public eMapNodeType m_eMapNodeType;
    public SavedEndRunMapNode() { }

    public SavedEndRunMapNode(MapNode _oNode)
    {
        // Only the node's world y coordinate and its type are kept.
        m_fYCoordinate = _oNode.transform.position.y;
        m_eMapNodeType = _oNode.MapNodeType;
    }
}


[Serializable]
public class SavedGameEntity
{
    /// <summary>
    /// Has no fields of its own.
    /// </summary>
    public SavedGameEntity() { }
}


[Serializable]
public class SavedRandom
{
    public string m_sName;
    public int m_iSeed;
    public int m_iCount;

    public SavedRandom() { }

    /// <summary>
    /// Saves the generator under the given name, together with its seed and its m_iCount value.
    /// </summary>
    public SavedRandom(string _sName, RandomUtils.UpRandom _oRandom)
    {
        m_sName = _sName;
        m_iSeed = _oRandom.m_iSeed;
        m_iCount = _oRandom.m_iCount;
    }
}
