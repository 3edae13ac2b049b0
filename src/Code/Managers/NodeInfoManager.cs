/*
 * Keeps a scene-wide registry of NodeInfoSO assets, split into assets used for normal map scenes
 * and assets for hidden nodes. getFilteredScenes matches a node's type, biome and progression
 * against these assets. getScene removes excluded names from that result and picks one at random.
 * Other methods map a scene name back to its asset or type, pick a campfire scene by biome, count
 * assets per type and biome, and record which node types have assets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NodeInfoManager : SceneSingleton<NodeInfoManager>
{
    [Header("Scenes spawned when generating map")]
    public List<NodeInfoSO> m_aoScenesInfo = new List<NodeInfoSO>();

    [Header("Scenes spawned when a hidden node is created")]
    public List<NodeInfoSO> m_aoScenesHiddenNode = new List<NodeInfoSO>();

    public List<eMapNodeType> m_aeUsedTypes = new List<eMapNodeType>();
    public List<eMapNodeType> m_aeUnUsedTypes = new List<eMapNodeType>();

    List<NodeInfoSO> m_aoTempScenesInfo = new List<NodeInfoSO>();

    #region PublicMethods
    /// <summary>
    /// Lowercases each chosen party class name and checks whether the scene name contains it; the
    /// check is case-sensitive, so only lowercase class text in the scene name matches.
    /// </summary>
    bool isRecruitmentOfAnyClassInParty(string _sSceneName)
    {
        List<eAdventurerClass> aeParty = SceneSingleton<GameCommon>.Instance.getChosenPartyClasses();
        for(int i = 0; i < aeParty.Count; ++i)
        {
            string sClass = aeParty[i].ToString().ToLower();
            if(_sSceneName.Contains(sClass))
            {
                return true;
            }
        }

        return false;
    }

    public string getScene(MapNode _oNode, string[] _asExcludedScenes)
    {

        List<string> asScenes = new List<string>();
        foreach (var sName in getFilteredScenes(_oNode))
        {
            if (_asExcludedScenes.isNullOrEmpty() || !_asExcludedScenes.Contains(sName))
            {
                asScenes.Add(sName);
            }
        }

        // When every candidate is filtered or excluded, the method logs a warning and returns an
        // empty string instead of a scene name.
        if (asScenes.Count == 0)
        {
            Deb.logWarning("Scene NOT FOUND!");
            return "";
        }

        return asScenes.getRandomElement("SCENE","[NodeInfoManager] Select scene for a map node while excluding some");
    }

    public string[] getFilteredScenes(MapNode _oNode)
    {
        // Anomalous nodes draw from the Combat scenes.
        eMapNodeType eNodeType = (_oNode.MapNodeType == eMapNodeType.Anomalous) ? eMapNodeType.Combat : _oNode.MapNodeType;
        float fProgression = _oNode.m_fProgression;
        eBiome eBiome = _oNode.m_eBiome;

        // Hidden nodes read from the hidden-node list; every other type reads from the normal
        // list.
        NodeInfoSO[] ascenes = getScenesInfo(eNodeType == eMapNodeType.Hidden).ToArray();
        List<string> asFilteredScenes = new List<string>();

        for(int i = 0; i < ascenes.Length; ++i)
        {
            NodeInfoSO oInfo = ascenes[i];
            if (oInfo.canBeShownInMap())
            {
                // A recruitment asset is dropped when its asset name contains the class of any
                // current party member.
                if (oInfo.m_eMapNodeType == eMapNodeType.Recruitment && isRecruitmentOfAnyClassInParty(oInfo.name))
                {
                    continue;
                }

                // An asset fits when its type equals the node's type, when its type is None (fits
                // any node), or when the node is Hidden (every hidden asset fits).
                if (oInfo.m_eMapNodeType == eNodeType || oInfo.m_eMapNodeType == eMapNodeType.None || eNodeType == eMapNodeType.Hidden)
                {
                    // Tutorial nodes skip the biome test, and assets with biome None fit any
                    // biome.
                    if (_oNode.MapNodeType == eMapNodeType.Scene_Tutorial || _oNode.MapNodeType == eMapNodeType.Scene_Tutorial_2 || oInfo.m_oBiome == eBiome || oInfo.m_oBiome == eBiome.None)
                    {
                        // Progression must lie within [x, y] inclusive; with (0.2, 0.6), a
                        // progression of 0.6 passes and 0.61 is skipped.
                        if (fProgression < oInfo.m_vProgression.x || fProgression > oInfo.m_vProgression.y)
                        {
                            continue;
                        }

                        asFilteredScenes.Add(oInfo.getSceneName());
                    }
                }

            }
        }

        return asFilteredScenes.ToArray();

    }

    /// <summary>
    /// Collects campfire assets whose names do not contain "tutorial". A None biome accepts all of
    /// them with a warning; otherwise only a matching biome is accepted, or any biome when _bAny is
    /// set. An empty result retries once with _bAny true.
    /// </summary>
    public string getCampfire(eBiome _eBiome, bool _bAny = false)
    {
        List<NodeInfoSO> ascene = new List<NodeInfoSO>();

        for (int i = 0; i < getScenesInfo().Count; ++i)
        {
            NodeInfoSO nodeInfo = getScenesInfo()[i];
            if (!nodeInfo.name.Contains("tutorial") && nodeInfo.m_eMapNodeType == eMapNodeType.Campfire)
            {
                if(_eBiome == eBiome.None)
                {
                    Deb.logWarning("None biome error in campfire");
                    ascene.Add(nodeInfo);
                }
                else if (nodeInfo.m_oBiome == _eBiome)
                {
                    ascene.Add(nodeInfo);
                }
                else if(_bAny)
                {
                    Deb.logWarning("Any campfire of type Biome");
                    ascene.Add(nodeInfo);
                }
            }
        }

        if (ascene.Count == 0)
        {
            return getCampfire(_eBiome, true);
        }

        return ascene.getRandomElement("RUN", "[NodeInfoManager] Select campfire scene").getSceneName();
    }

    /// <summary>
    /// Searches the normal list first and then the hidden list, so a scene in both reports its
    /// normal type; an unknown scene yields None.
    /// </summary>
    public eMapNodeType getSceneType(string _sScene)
    {
        List<NodeInfoSO> scenes = new List<NodeInfoSO>();
        scenes.AddRange(getScenesInfo());
        scenes.AddRange(getScenesInfo(true));

        for (int i = 0; i < scenes.Count; ++i)
        {
            NodeInfoSO nodeInfo = scenes[i];
            if(nodeInfo.getSceneName() == _sScene)
            {
                return nodeInfo.m_eMapNodeType;
            }
        }

        return eMapNodeType.None;
    }

    public NodeInfoSO getNodeInfo(string _sScene)
    {
        List<NodeInfoSO> scenes = new List<NodeInfoSO>();
        scenes.AddRange(getScenesInfo());
        scenes.AddRange(getScenesInfo(true));

        for (int i = 0; i < scenes.Count; ++i)
        {
            NodeInfoSO nodeInfo = scenes[i];
            if (nodeInfo.getSceneName() == _sScene)
            {
                return nodeInfo;
            }
        }

        // An unknown scene name falls back to the first asset of the combined list rather than
        // null.
        return scenes[0];
    }

    /// <summary>
    /// Starts from a fixed list of candidate types and moves every non-campfire type found among
    /// the normal assets from unused to used. With assets of only Combat and Store, used becomes
    /// {Combat, Store} and nine types stay unused. A found type outside the candidate list is added
    /// to used only.
    /// </summary>
    public void setUnusedTypes()
    {
        m_aeUsedTypes.Clear();
        m_aeUnUsedTypes = new List<eMapNodeType>()
        {
            eMapNodeType.Event,
            eMapNodeType.Non_Combat_Event,
            eMapNodeType.Optional_Combat,
            eMapNodeType.Combat,
            eMapNodeType.Combat_Mini_Boss,
            eMapNodeType.Combat_First_Boss,
            eMapNodeType.Combat_Second_Boss,
            eMapNodeType.Store,
            eMapNodeType.Quest,
            eMapNodeType.Quest_Objective,
            eMapNodeType.Unknown,
        };

        for (int i = 0; i < getScenesInfo().Count; ++i)
        {
            NodeInfoSO nodeInfo = getScenesInfo()[i];

            if (!m_aeUsedTypes.Contains(nodeInfo.m_eMapNodeType) && nodeInfo.m_eMapNodeType != eMapNodeType.Campfire)
            {
                m_aeUsedTypes.Add(nodeInfo.m_eMapNodeType);
                m_aeUnUsedTypes.Remove(nodeInfo.m_eMapNodeType);
            }
        }
    }
    public bool isASpecialNodeType(eMapNodeType  _eType)
    {
        return _eType == eMapNodeType.Scene_Tutorial || _eType == eMapNodeType.Scene_Tutorial_2 || _eType == eMapNodeType.Rift || _eType == eMapNodeType.Campfire;
    }
    /// <summary>
    /// The normal list is returned as a new copy, so callers can change it without touching
    /// m_aoScenesInfo; the hidden list is returned as the field itself.
    /// </summary>
    public List<NodeInfoSO> getScenesInfo(bool _bisHiddenNode = false)
    {
        if (_bisHiddenNode)
        {
            return m_aoScenesHiddenNode;
        }

        List<NodeInfoSO> aoScenesInfo = new List<NodeInfoSO>();
        aoScenesInfo.AddRange(m_aoScenesInfo);

        return aoScenesInfo;
    }
    /// <summary>
    /// Counts only normal assets whose biome matches exactly, so assets with biome None are not
    /// counted for other biomes.
    /// </summary>
    public int getNumberOfNodes(eMapNodeType _eMapType,eBiome _eBiome)
    {
        int iNumberOfNodes = 0;
        for(int i = 0; i < m_aoScenesInfo.Count; ++i)
        {
            NodeInfoSO oNodeInfo = m_aoScenesInfo[i];
            if(oNodeInfo.m_oBiome == _eBiome && oNodeInfo.m_eMapNodeType == _eMapType)
            {
                ++iNumberOfNodes;
            }
        }
        return iNumberOfNodes;
    }
    /// <summary>
    /// Checks hidden assets first, then normal ones, by exact ordinal match on the scene name.
    /// </summary>
    public bool containsNodeInfoForBuild(string sSceneName)
    {
        for (int i = 0; i < m_aoScenesHiddenNode.Count; ++i)
        {
            if (m_aoScenesHiddenNode[i].getSceneName().Equals(sSceneName))
            {
                return true;
            }
        }

        for (int i = 0; i < m_aoScenesInfo.Count; ++i)
        {
            if (m_aoScenesInfo[i].getSceneName().Equals(sSceneName))
            {
                return true;
            }
        }

        return false;
    }

    #endregion

}
