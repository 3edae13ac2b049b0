/*
 * Holds small and big icons for one node prize type. Small returns the small icon, and every other
 * size returns the big one.
 */
using UnityEngine;

[System.Serializable]
public class SpecialLootToIcon
{
    public eNodePrize m_eType;
    public Sprite m_oIconSmall;
    public Sprite m_oIconBig;

    public Sprite getIcon(eSize _eSize)
    {
        switch (_eSize)
        {
            case eSize.Small: return this.m_oIconSmall;
        }
        return this.m_oIconBig;
    }
}
