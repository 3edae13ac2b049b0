/*
 * Pairs an eArc value with the Sprite shown for it, serialized so both can be set in the Inspector
 * and read back through read-only properties.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
struct ArcNodeIcon
{
    #region Variables
    [SerializeField] private eArc m_eArcType;
    [SerializeField] private Sprite m_eSprite;
    #endregion

    #region Properties
    public eArc Type => m_eArcType;
    public Sprite Sprite => m_eSprite;
    #endregion
}
