/*
 * Describes a map event that sits between two nodes. init copies the previous node ID, the next
 * node ID and the event type from its data, and read-only properties expose them.
 * getTriggerThreshold returns this object's distance from the origin node, less an offset and
 * never below zero. triggerAnimation plays the configured events.
 */
using UnityEngine;

public class BetweenNodesMapInfoEvent : MonoBehaviour
{
    public GameObject m_oOnExitMapInfo;
    [SerializeField] private GameObject m_oOnTriggerAnimation;
    [SerializeField] private float m_fWaitingTime = 1f;
    [SerializeField] private float m_fTriggerOffset = 0.5f;

    private int m_iFrom = -1;
    private int m_iTo = -1;
    private eMapInfo m_eType;

    public int From => m_iFrom;
    public int To => m_iTo;
    public eMapInfo Type => m_eType;

    public void init(MapInfoData _oData)
    {
        m_iFrom = _oData.m_iPreviousNodeID;
        m_iTo = _oData.m_iNodeID;
        m_eType = _oData.m_eMapInfo;
    }

    public void triggerAnimation()
    {
        HOCUtils.playHOCEvents(m_oOnTriggerAnimation);
    }

    public float getTriggerThreshold()
    {
        MapNode l_oFrom = StateMachineSingleton<MapManager>.Instance.getNode(m_iFrom);
        // If the origin node is not found, this object's own position is used, so the distance is
        // zero and the threshold clamps to 0.
        Vector2 l_vFrom = l_oFrom != null ? (Vector2)l_oFrom.transform.position : (Vector2)transform.position;
        // Example: at 3 units from the origin node with an offset of 0.5, the threshold is 2.5.
        return Mathf.Max(0f, Vector2.Distance(l_vFrom, transform.position) - m_fTriggerOffset);
    }

    public float getWaitingTime()
    {
        return m_fWaitingTime;
    }
}
