/*
 * Describes one story arc node as Inspector data: when it can appear on the map and which
 * biome-specific scene it loads. init picks a target column by drawing a random fraction from the
 * node's range and taking the first column that lies strictly between that fraction and the range
 * maximum. canBeAdded then applies, in order, the optional condition, the column and biome rules
 * for fixed nodes, the run and progress thresholds, and finally a probability roll. Biome matching
 * is a case-insensitive search for the biome's enum name inside each scene name, and the first
 * match wins.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ArcNode
{
    [SerializeField] NodeInfoSO[] m_aoArcScenesPrefabs;

    [SerializeField] eArcNodeType m_eType;
    [SerializeField] eArc m_eArcType;
    [SerializeField] int m_iRunNumber;
    [SerializeField] int m_iProgress;
    /// <summary>
    /// Although named like an integer, this is a 0 to 1 chance compared against a random value in
    /// canBeAdded.
    /// </summary>
    [SerializeField, Range(0, 1)] float m_iProbability;
    private float m_fColumnRange = -1;
    [SerializeField, Range(0f, 1f)] float m_fColumnRangeMin;
    [SerializeField, Range(0f, 1f)] float m_fColumnRangeMax;
    [SerializeField] Dialogue m_oDialogue;
    [SerializeField] DialoguePositioner.eDialoguePosition m_eDialoguePosition;
    [SerializeField] Vector3 m_vOffset;
    private int m_iColumnToAppear = -1;
    [SerializeReference] Condition m_oCondition;


    public eArcNodeType NodeType => m_eType;
    public eArc Type => m_eArcType;
    public int ColumnToAppear => m_iColumnToAppear;
    public void init()
    {
        // Caps the drawn fraction so it stays below the end of the map. With 21 total nodes this
        // gives 1 - 2/20 = 0.9.
        float minDistance = 1f - (2f / (float)(StateMachineSingleton<MapManager>.Instance.m_oGenerator.getCurrentMapTotalNodes() - 1));
        m_fColumnRange = RandomUtils.range("MAP", m_fColumnRangeMin, m_fColumnRangeMax, "[ArcNode] Column range min");
        m_fColumnRange = Mathf.Clamp(m_fColumnRange, 0, minDistance);

        int columns = StateMachineSingleton<MapManager>.Instance.getColumns();
        // Example: with 10 columns, a drawn fraction of 0.35 and a maximum of 0.6, columns 0 to 3
        // are skipped and column 4 (0.4) is chosen. If no column lies strictly between the two
        // values, m_iColumnToAppear keeps its previous value, which is -1 on the first init.
        for (int i = 0; i <= columns; i++)
        {
            float columnPercentage = (float)i / (float)columns;
            if (columnPercentage <= m_fColumnRange || columnPercentage >= m_fColumnRangeMax)
            {
                continue;
            }
            else
            {
                m_iColumnToAppear = i;
                break;
            }
        }
    }
    public bool canBeAdded()
    {
        if (m_oCondition != null && !m_oCondition.isMet())
        {
            return false;
        }

        // Fixed nodes appear only on their chosen column and only if one of their scenes matches
        // the next node's biome.
        if (m_eType == eArcNodeType.Fixed)
        {
            if (m_iColumnToAppear != StateMachineSingleton<MapManager>.Instance.NextNode.m_iColumn)
                return false;

            if (!isAnyBiomeMatchingCurrentNode())
                return false;
        }

        // A negative run number or a negative progress value makes the node available without the
        // threshold checks or the probability roll.
        if (m_iRunNumber < 0)
        {
            return true;
        }

        if (m_iProgress < 0)
        {
            return true;
        }

        if (DataManager.SaveDataProgression.m_iRunsCompleted < m_iRunNumber)
        {
            return false;
        }


        // The count must equal m_iProgress exactly, so the node belongs to one step of the arc: it
        // is blocked both before and after that step.
        if (StateMachineSingleton<MapManager>.Instance.ArcNodesController.getArcEventsTriggered(
            m_eArcType,
            eArcTriggerEvent.onEnterNode,
            eActs.First) != m_iProgress)
        {
            return false;
        }


        // The random draw happens only after every earlier check has passed.
        if (RandomUtils.value("NODE", "[ArcNode] Can be added check") > m_iProbability)
        {
            return false;
        }

        return true;
    }

    private bool isAnyBiomeMatchingCurrentNode()
    {
        return getSceneNameMatchingNextBiomeNode() != "";
    }
    /// <summary>
    /// Returns the asset name of the first NodeInfoSO whose scene name contains the current node's
    /// biome, or an empty string when none does.
    /// </summary>
    public string getSceneNameMatchingCurrentBiomeNode()
    {
        string biome = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_eBiome.ToString().ToLower();
        foreach (NodeInfoSO info in m_aoArcScenesPrefabs)
        {
            if (info.getSceneName().ToLower().Contains(biome))
            {
                return info.name;
            }
        }
        return "";
    }

    public string getSceneNameMatchingNextBiomeNode()
    {
        string biome = StateMachineSingleton<MapManager>.Instance.NextNode.m_eBiome.ToString().ToLower();
        foreach (NodeInfoSO info in m_aoArcScenesPrefabs)
        {
            if (info.getSceneName().ToLower().Contains(biome))
            {
                return info.name;
            }
        }
        return "";
    }

    /// <summary>
    /// Unlike the two methods above, this returns the scene name instead of the asset name.
    /// </summary>
    public string getSceneNameMatchingBiome(eBiome _eBiome)
    {
        string biome = _eBiome.ToString().ToLower();
        foreach (NodeInfoSO info in m_aoArcScenesPrefabs)
        {
            if (info.getSceneName().ToLower().Contains(biome))
            {
                return info.getSceneName();
            }
        }
        return "";
    }

    public eBiome[] getBiomes()
    {
        System.Collections.Generic.List<eBiome> aux = new System.Collections.Generic.List<eBiome>();
        foreach (NodeInfoSO info in m_aoArcScenesPrefabs)
        {
            string name = info.getSceneName().ToLower();
            // Only the first seven eBiome values are tried, and only the first one found in each
            // scene name is recorded. Duplicates are skipped, so the array lists each biome at
            // most once, in order of first appearance.
            for (int i = 0; i < 7; i++)
            {
                eBiome biome = (eBiome)i;
                string biomeName = biome.ToString().ToLower();
                if (name.Contains(biomeName))
                {
                    if (!aux.Contains(biome))
                        aux.Add(biome);
                    break;
                }
            }
        }
        return aux.ToArray();
    }


    /// <summary>
    /// Returns false when no dialogue is set. Otherwise it activates the dialogue object and hands
    /// it to the DialogueManager.
    /// </summary>
    public bool initializeDialogue()
    {
        if (m_oDialogue == null)
            return false;

        m_oDialogue.gameObject.SetActive(true);
        SceneSingleton<DialogueManager>.Instance.Dialogue = m_oDialogue;
        return true;
    }
}
