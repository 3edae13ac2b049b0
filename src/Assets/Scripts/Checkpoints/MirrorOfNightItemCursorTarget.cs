using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Upon hovering the crystal, an animation will be played.
/// Also, if the element is locked, the animation will be different.
/// </summary>
public class MirrorOfNightItemCursorTarget : CursorTarget
{
    [Header("Mirror Of Night")]
    MirrorOfNightItem m_oMirroOfNightItem;

    [SerializeField]
    GameObject m_onCursorEnterAccesible;

    [SerializeField]
    GameObject m_onCursorExitAccesible;

    [SerializeField]
    GameObject m_onCursorClickAccesible;

    [SerializeField]
    GameObject m_onCursorEnterDeactivated;

    [SerializeField]
    GameObject m_onCursorExitDeactivated;

    [SerializeField]
    GameObject m_onCursorClickDeactivated;

    protected override void Awake()
    {
        base.Awake();
        m_oMirroOfNightItem = GetComponent<MirrorOfNightItem>();
    }

    /// <summary>
    /// Upon mouse entering, play different events, depending in the status of the element
    /// </summary>
    /// <returns>true, if the element is interactible, false otherwise</returns>
    override public bool onMouseEnter()
    {
        base.onMouseEnter();

        if (enabled)
        {
            if (!m_oMirroOfNightItem.isUnlocked())
            {
                if (!ReferenceEquals(m_onCursorEnterDeactivated, null))
                {
                    HOCUtils.playHOCEvents(m_onCursorEnterDeactivated);
                }
            }
            else
            {
                if (!ReferenceEquals(m_onCursorEnterAccesible, null))
                {
                    HOCUtils.playHOCEvents(m_onCursorEnterAccesible);
                }
            }
        }

        return enabled;
    }

    /// <summary>
    /// Upon mouse exiting, play different events, depending in the status of the element
    /// </summary>
    /// <returns>true, if the element is interactible, false otherwise</returns>
    override public bool onMouseExit()
    {
        base.onMouseExit();

        if (enabled)
        {
            if (!m_oMirroOfNightItem.isUnlocked())
            {
                if (!ReferenceEquals(m_onCursorExitDeactivated, null))
                {
                    HOCUtils.playHOCEvents(m_onCursorExitDeactivated);
                }
            }
            else
            {
                if (!ReferenceEquals(m_onCursorExitAccesible, null))
                {
                    HOCUtils.playHOCEvents(m_onCursorExitAccesible);
                }
            }
        }

        return enabled;
    }

    /// <summary>
    /// Upon mouse clicking, play different events, depending in the status of the element
    /// </summary>
    /// <returns>true, if the element is interactible, false otherwise</returns>
    override public bool onMouseClick()
    {
        base.onMouseClick();

        if (enabled)
        {
            if (!m_oMirroOfNightItem.isUnlocked())
            {
                if (!ReferenceEquals(m_onCursorClickDeactivated, null))
                {
                    HOCUtils.playHOCEvents(m_onCursorClickDeactivated);
                }
            }
            else
            {
                if (!ReferenceEquals(m_onCursorClickAccesible, null))
                {
                    HOCUtils.playHOCEvents(m_onCursorClickAccesible);
                }
            }
        }

        return enabled;
    }
}
