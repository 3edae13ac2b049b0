/*
 * Unity component that stores one map tile's 3x3 terrain grid alongside its collider, UI image and
 * mask sprite, and exposes the grid and its stored counts through read-only properties.
 */
using UnityEngine.UI;
using UnityEngine;

public class MapTile : MonoBehaviour
{
    public enum TERRAIN
    {
        WATER,
        EARTH,
        WILDCARD
    }

    [HideInInspector]
    [SerializeField]
    private TERRAIN[] m_bConnections = new TERRAIN[9];

    public PolygonCollider2D m_oCollision;

    public Image m_oImage;

    [SerializeField]
    private bool m_bContainsWildCard;

    [SerializeField]
    private Vector2Int m_vNumberOfConnections;

    [SerializeField]
    private uint m_iNumberOfTerrain;

    public TERRAIN[] Connections
    {
        get
        {
            // Returns the array itself, so a caller's changes land in this tile.
            return m_bConnections;
        }
    }

    public TERRAIN[,] ConnectionMatrix
    {
        get
        {
            // 3x3 since we have 3xN top, bottom, left and right
            TERRAIN[,] connections = new TERRAIN[3, 3];

            for (int x = 0; x < 3; ++x)
            {
                for (int y = 0; y < 3; ++y)
                {
                    // Index 5, for instance, becomes x = 2, y = 1.
                    connections[x, y] = m_bConnections[x + 3 * y];
                }
            }

            return connections;
        }
    }

    public Vector2Int NumberOfConnections
    {
        get
        {
            return m_vNumberOfConnections;
        }
    }

    public uint NumberOfTerrain
    {
        get
        {
            return m_iNumberOfTerrain;
        }
    }

    public bool ContainsWildCard
    {
        get
        {
            return m_bContainsWildCard;
        }
    }

    public Sprite m_oMask;
    
}
