using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;

#if UNITY_EDITOR

using UnityEditor;

using Debug = UnityEngine.Debug;
#endif

public class MapConfiguration : MonoBehaviour
{
    private List<bool> m_abGrid;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_terrainPercentage;

    [HideInInspector]
    [SerializeField]
    private Vector2Int m_vGridSize;

    [SerializeField]
    private MapTile[] m_tiles;

    [HideInInspector]
    [SerializeField]
    private Vector2Int m_vSize;

    [SerializeField]
    [HideInInspector]
    private Vector2Int m_vInitialNodePos;

    [SerializeField]
    [HideInInspector]
    private Vector2Int m_vFinalNodePos;

    #region LIMITS

    [HideInInspector]
    [SerializeField]
    private Transform m_oTopLimitTr;

    [HideInInspector]
    [SerializeField]
    private Transform m_oRightLimitTr;

    [HideInInspector]
    [SerializeField]
    private Transform m_oBottomLimitTr;

    [HideInInspector]
    [SerializeField]
    private Transform m_oLeftLimitTr;

    public void handleArray()
    {
        m_abGrid = new List<bool>();

        for (int i = 0; i < m_vGridSize.x * m_vGridSize.y; ++ i)
        {
            m_abGrid.Add(false);
        }
    }

    public List<bool> Grid
    {
        get
        {
            if (m_abGrid == null)
            {
                handleArray();
            }

            return m_abGrid;
        }

        set
        {
            m_abGrid = value;
        }
    }

    public bool GetGridElement(int _x, int _y)
    {
        int index = _y * m_vGridSize.x + _x;
        return m_abGrid[index];
    }

    public Vector2Int GridSize
    {
        get
        {
            return m_vGridSize;
        }
    }

    public MapTile[] Tiles
    {
        get
        {
            return m_tiles;
        }
    }

    public Vector2Int Size
    {
        get
        {
            return m_vSize;
        }
    }

    public float TerrainPercentage
    {
        get
        {
            return m_terrainPercentage;
        }
    }

    public Vector2Int InitialNodePos
    {
        get
        {
            return m_vInitialNodePos;
        }
    }

    public Vector2Int FinalNodePos
    {
        get
        {
            return m_vFinalNodePos;
        }
    }

    #endregion
}
