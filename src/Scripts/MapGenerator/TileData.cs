/*
 * Serializable description of one tile variant: its prefabs and sprites, lists of tile indices
 * allowed beside each side, and twelve edge flags, three per side. rotateFrom fills the flags from
 * another tile turned a quarter turn, and calculateTerrainPercentage reduces them to the fraction
 * of flags set.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TileData
{
    public List<GameObject> m_aoTiles = new List<GameObject>();
    public List<Sprite> m_aoTiles2D = new List<Sprite>();

    public List<int> m_aoLeftTiles = new List<int>();
    public List<int> m_aoRightTiles = new List<int>();
    public List<int> m_aoTopTiles = new List<int>();
    public List<int> m_aoBottomTiles = new List<int>();

    public bool m_bTop1;
    public bool m_bTop2;
    public bool m_bTop3;

    public bool m_bLeft1;
    public bool m_bLeft2;
    public bool m_bLeft3;

    public bool m_bRight1;
    public bool m_bRight2;
    public bool m_bRight3;

    public bool m_bBottom1;
    public bool m_bBottom2;
    public bool m_bBottom3;

    public int m_i90DegreesRotations;

    public int m_iIndex;

    public float m_fTerrainPercentage;

    /// <summary>
    /// Right moves to bottom, bottom to left, left to top, top to right; the moves onto bottom and
    /// top reverse the 1..3 order. Only the twelve flags change, not the lists, index or rotation
    /// count.
    /// </summary>
    public void rotateFrom(TileData _oTileData)
    {
        m_bBottom1 = _oTileData.m_bRight3;
        m_bBottom2 = _oTileData.m_bRight2;
        m_bBottom3 = _oTileData.m_bRight1;

        m_bLeft1 = _oTileData.m_bBottom1;
        m_bLeft2 = _oTileData.m_bBottom2;
        m_bLeft3 = _oTileData.m_bBottom3;

        m_bTop1 = _oTileData.m_bLeft3;
        m_bTop2 = _oTileData.m_bLeft2;
        m_bTop3 = _oTileData.m_bLeft1;

        m_bRight1 = _oTileData.m_bTop1;
        m_bRight2 = _oTileData.m_bTop2;
        m_bRight3 = _oTileData.m_bTop3;
    }

    public void calculateTerrainPercentage()
    {
        // The count is added to the field's current value before dividing; starting from 0 with
        // six flags set, the result is 6 / 12 = 0.5.
        m_fTerrainPercentage +=
            (m_bTop1 ? 1 : 0) + (m_bTop2 ? 1 : 0) + (m_bTop3 ? 1 : 0)
          + (m_bLeft1 ? 1 : 0) + (m_bLeft2 ? 1 : 0) + (m_bLeft3 ? 1 : 0)
          + (m_bRight1 ? 1 : 0) + (m_bRight2 ? 1 : 0) + (m_bRight3 ? 1 : 0)
          + (m_bBottom1 ? 1 : 0) + (m_bBottom2 ? 1 : 0) + (m_bBottom3 ? 1 : 0);
        // From 0 to 1 (12 since we would calculate each (x, y) element twice)
        m_fTerrainPercentage /= 12;
    }

    /// <summary>
    /// Each helper copies one corner flag onto the adjacent side sharing that corner, here Top1
    /// onto Left1.
    /// </summary>
    private void top1()
    {
        m_bLeft1 = m_bTop1;
    }

    private void left1()
    {
        m_bTop1 = m_bLeft1;
    }

    private void top3()
    {
        m_bRight1 = m_bTop3;
    }

    private void right1()
    {
        m_bTop3 = m_bRight1;
    }

    private void left3()
    {
        m_bBottom1 = m_bLeft3;
    }

    private void bottom1()
    {
        m_bLeft3 = m_bBottom1;
    }

    private void right3()
    {
        m_bBottom3 = m_bRight3;
    }

    private void bottom3()
    {
        m_bRight3 = m_bBottom3;
    }


}
