/*
 * Holds designer-edited rules for placing map node types. Each NodeModification sets a node type,
 * a count range, a map part, biomes, time of day, column placement and spacing limits, and can be
 * gated by an optional Condition. MapNodesModifications is the component that owns two lists of
 * these rules, specific and generic, and hands them out through getters. On Awake only the
 * specific list is corrected, and only for its count ranges. Column placement is resolved per call
 * through getColumnIndexRange, which can draw a new random range each time.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
internal struct PercentageRange
{
    [Range(0f,1f)]
    [SerializeField]
    private float m_fminPercentage;
    [Range(0, 1f)]
    [SerializeField]
    private float m_fmaxPercentage;

    public float MinPercentage { get => m_fminPercentage; }
    public float MaxPercentage { get => m_fmaxPercentage; }
    /// <summary>
    /// Pulls min down to max when they cross; handlePercentageMax resolves the same crossing by
    /// raising max instead.
    /// </summary>
    void handlePercentageMin()
    {
        if(m_fminPercentage > m_fmaxPercentage)
        {
            m_fminPercentage = m_fmaxPercentage;
        }
    }
    void handlePercentageMax()
    {
        if (m_fminPercentage > m_fmaxPercentage)
        {
            m_fmaxPercentage = m_fminPercentage;
        }
    }
}

[System.Serializable]
public class NodeModification
{
    [SerializeField]
    [HideInInspector]
    private eModificationType m_eModificationType;
    [SerializeField]
    private eMapPart m_eMapPart = eMapPart.First;
    [SerializeField]
    private eMapNodeType m_eNodeType;
    [SerializeField]
    private Vector2Int m_vNumberOfNodesRange = new Vector2Int(0, 10);
    [SerializeField]
    private eTimeOfDay m_eTimePositions;
    [SerializeField]
    private List<eBiome> m_aeBiome = new List<eBiome>();
    [SerializeField]
    private ePosition m_ePositionType;
    [SerializeField]
    private uint m_iColumn;
    [SerializeField]
    private List<PercentageRange> m_aoColumnPercentageRange;
    [SerializeField]
    private uint m_iMaxNumberOfNodesPerPath;
    [SerializeField]
    private bool m_bLimitNodesPerPath;
    [SerializeField]
    [Tooltip("Distance in the map is calculated by the number of columns of distance in the same path. For example, the distance of two stores, one being in column 3 and other in column 4 but in different paths, it’s infinite.")]
    private uint m_iNumberOfNodesInbetween;
    [SerializeField]
    private uint m_iWeight;
    [SerializeField]
    [Tooltip("Two nodes are considered to share choice if they have the same node tag and have a common parent node that is connected to them one step backwards.")]
    private bool m_bShareChoice;
    [SerializeField]
    [Tooltip("When selecting a node, all its connections need to be non assigned nodes")]
    private bool m_bIgnoreSocialDistance;
    [SerializeReference]
    private Condition m_oCondition;

    #region PublicMethods
    public bool isSpecific()
    {
        return m_eModificationType == eModificationType.Specific;
    }
    #endregion
    #region Auxiliars
    bool isGeneric()
    {
        return m_eModificationType == eModificationType.Generic;
    }
    bool showColumn()
    {
        return m_ePositionType == ePosition.FixedColumn && m_eModificationType == eModificationType.Specific;
    }
    bool showPercentageRange()
    {
        return m_ePositionType == ePosition.FixedRange && m_eModificationType == eModificationType.Specific;
    }
    /// <summary>
    /// Generic rules never limit nodes per path, so the flag is forced off here and any serialized
    /// true value is discarded.
    /// </summary>
    public void init(bool _bIsGeneric)
    {
        m_eModificationType = _bIsGeneric ? eModificationType.Generic : eModificationType.Specific;

        if (m_eModificationType == eModificationType.Generic)
        {
            m_bLimitNodesPerPath = false;
        }
    }
    #endregion

    #region PropertyMethods
    public eMapNodeType NodeType { get => m_eNodeType; }
    public Vector2Int NumberOfNodesRange { get => m_vNumberOfNodesRange; }
    public eTimeOfDay TimeOfDay { get => m_eTimePositions; }
    public uint Weight { get => m_iWeight; }
    public bool ApplySocialDistance { get => !m_bIgnoreSocialDistance; }
    /// <summary>
    /// Returns a (first, last) column pair. Generic rules span columns 1 to max-1, a fixed column
    /// returns the same clamped value twice, and a range rule picks one of its percentage ranges at
    /// random, weighted by width, and maps each end p to ceil(1 + p*(max-1)).
    /// </summary>
    public (uint, uint) getColumnIndexRange(uint _iMaxColumn)
    {
        (uint, uint) puiPositions;

        if (m_eModificationType == eModificationType.Generic)
        {
            puiPositions.Item1 = (uint)1;
            puiPositions.Item2 = (uint)_iMaxColumn - 1;
        }
        else if (m_ePositionType == ePosition.FixedColumn)
        {
            // Clamped to 0..max, so this branch can return column 0 or max, which the generic
            // branch leaves out.
            uint uiClamped = (uint)Mathf.Clamp(m_iColumn, 0, _iMaxColumn);
            puiPositions.Item2 = uiClamped;
            puiPositions.Item1 = uiClamped;
        }
        else
        {
            List<ProbabilityPair<Vector2>> aoPair = new List<ProbabilityPair<Vector2>>();
            foreach (Vector2 v2Pair in ColumnPercentageRange)
            {
                // Weight is the range width, so (0.2, 0.5) with weight 0.3 is drawn three times as
                // often as (0.8, 0.9) with weight 0.1.
                aoPair.Add(new ProbabilityPair<Vector2>(v2Pair, v2Pair.y - v2Pair.x));
            }

            ProbabilityUtils.normalizeProbabilities(aoPair);
            Vector2 vRandomPair = ProbabilityUtils.getRandom(aoPair, "MAP", "[MapNodesModifications] Select column index range");

            // Example: max 10 and range (0.2, 0.5) give ceil(2.8)=3 and ceil(5.5)=6, so columns 3
            // to 6; a fraction of 0 lands on column 1.
            puiPositions.Item1 = (uint)Mathf.CeilToInt(1f + vRandomPair.x * (_iMaxColumn - 1));
            puiPositions.Item2 = (uint)Mathf.CeilToInt(1f + vRandomPair.y * (_iMaxColumn - 1));
        }
        return puiPositions;
    }
    List<Vector2> ColumnPercentageRange
    {
        get
        {
            List<Vector2> listToReturn = new List<Vector2>();
            foreach (PercentageRange PercentPair in m_aoColumnPercentageRange)
            {
                Vector2 v2Pair;
                // Swaps crossed bounds so x <= y, which the width weight and the column mapping
                // depend on.
                if (PercentPair.MinPercentage > PercentPair.MaxPercentage)
                {
                    v2Pair = new Vector2(PercentPair.MaxPercentage, PercentPair.MinPercentage);
                }
                else
                {
                    v2Pair = new Vector2(PercentPair.MinPercentage, PercentPair.MaxPercentage);
                }

                listToReturn.Add(v2Pair);
            }
            return listToReturn;
        }
    }
    public bool doesApplyInCurrentMap(eMapPart _eMapPart)
    {
        // Tests the map part stored in the run save data against this rule's map part with
        // contains.
        return m_eMapPart.contains(DataManager.SaveDataRun.m_eMapPart);
    }
    public uint NumberOfNodesInbetween { get => m_iNumberOfNodesInbetween; }
    public uint MaxNumberOfNodesPerPath { get => m_iMaxNumberOfNodesPerPath; }
    public bool LimitNodesPerPath { get => m_bLimitNodesPerPath; }
    public List<eBiome> Biomes { get => m_aeBiome; }
    public bool ShareChoice { get => m_bShareChoice; }
    /// <summary>
    /// A rule with no condition always counts as met.
    /// </summary>
    public bool IsConditionMet { get => m_oCondition == null || m_oCondition.isMet(); }
    #endregion
    #region Checks
    void handleNodeType()
    {
        // None is replaced by Combat, the same default that NodeInfoSO uses for its node type.
        if (m_eNodeType == eMapNodeType.None)
        {
            m_eNodeType = eMapNodeType.Combat;
        }
    }
    void handleRange()
    {
        // Example: (5, 2) becomes (5, 5); the lower bound is never lowered.
        if (m_vNumberOfNodesRange.x > m_vNumberOfNodesRange.y)
        {
            m_vNumberOfNodesRange.y = m_vNumberOfNodesRange.x;
        }
    }
    void handleLimitNodePerPath()
    {
        // Zero becomes 1, so the stored maximum is at least one node per path.
        if (m_iMaxNumberOfNodesPerPath == 0)
        {
            m_iMaxNumberOfNodesPerPath = 1;
        }
    }
    #endregion
    /// <summary>
    /// Only the count range is corrected here; the other handle methods are not called from this
    /// method.
    /// </summary>
    public void checkValues()
    {
        handleRange();
    }
}

public class MapNodesModifications : MonoBehaviour
{
    [SerializeField]
    private List<NodeModification> m_aoSpecificModifications = new List<NodeModification>();
    [SerializeField]
    private List<NodeModification> m_aoGenericModifications = new List<NodeModification>();

    void Awake()
    {
        checkAndCorrectValues();
    }

    void checkAndCorrectValues()
    {
        // Generic rules are not checked here, so their count ranges stay as serialized.
        foreach (NodeModification oModification in m_aoSpecificModifications)
        {
            oModification.checkValues();
        }
    }

    void onGenericAdded()
    {
        // Re-initialises every generic entry, existing ones included, so each keeps the Generic
        // type and loses any per-path limit.
        for (int i = 0; i < m_aoGenericModifications.Count; ++i)
        {
            m_aoGenericModifications[i].init(true);
        }
    }

    void onSpecificAdded()
    {
        // Re-initialises every specific entry as Specific; their per-path limit flags are left as
        // they were.
        for (int i = 0; i < m_aoSpecificModifications.Count; ++i)
        {
            m_aoSpecificModifications[i].init(false);
        }
    }

    #region PropertyMethods
    public List<NodeModification> SpecificModifications { get => m_aoSpecificModifications; }
    public List<NodeModification> GenericModifications { get => m_aoGenericModifications; }
    #endregion
}
