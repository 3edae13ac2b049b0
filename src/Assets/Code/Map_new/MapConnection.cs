/*
 * Stores the start and end map nodes of one link between nodes and plays that link's visual event
 * groups for each state change, such as appearing, being offered as an option, being visited or
 * being left empty. A highlight flag is set to true only when the link is shown as an option and
 * is cleared by the visited, unvisited, default and empty events. Appear events leave the flag as
 * it is. The link can also play the appear events of its end node, and of the first link leaving
 * that node, which chains the reveal one step further along the path.
 */
using UnityEngine;

public class MapConnection : MonoBehaviour
{
    MapNode m_oConnectedFrom;
    MapNode m_oConnectedTo;
    [SerializeField] LineRenderer m_oRenderer;
    [SerializeField] GameObject m_oOnAppear;
    [SerializeField] GameObject m_oOnTriggerFollowUpElements;
    [SerializeField] GameObject m_oOnEmpty;
    [SerializeField] GameObject m_oOnVisited;
    [SerializeField] GameObject m_oOnUnvisited;
    [SerializeField] GameObject m_oOnOption;
    [SerializeField] GameObject m_oOnDefault;
    [SerializeField] GameObject m_oOnEnterMapInfo;
    [SerializeField] GameObject m_oOnExitMapInfo;

    bool m_bIsHighlighted = false;
    public MapNode InitialMapNode => m_oConnectedFrom;
    public MapNode FinalMapNode => m_oConnectedTo;
    public LineRenderer Renderer => m_oRenderer;

    /// <summary>
    /// Must be called before any method that reads the end node. The highlight flag is reset so a
    /// reused connection starts unhighlighted.
    /// </summary>
    public void init(MapNode _oConnectedFrom, MapNode _oConnectedTo)
    {
        m_oConnectedFrom = _oConnectedFrom;
        m_oConnectedTo = _oConnectedTo;
        m_bIsHighlighted = false;
    }

    public void playOnVisitHOCEvents()
    {
        HOCUtils.playHOCEvents(m_oOnVisited, false);
        m_bIsHighlighted = false;
    }
    public void playOnUnvisitHOCEvents()
    {
        HOCUtils.playHOCEvents(m_oOnUnvisited, false);
        m_bIsHighlighted = false;
    }
    /// <summary>
    /// When the flag is true, the follow-up group plays after the appear group.
    /// </summary>
    public void playOnAppearHOCEvents(bool _bTriggerFollowUpElemets)
    {
        HOCUtils.playHOCEvents(m_oOnAppear, false);
        if (_bTriggerFollowUpElemets)
        {
            HOCUtils.playHOCEvents(m_oOnTriggerFollowUpElements, false);
        }
    }
    public void playAppearNode()
    {
        HOCUtils.playHOCEvents(m_oConnectedTo.m_oOnAppear, false);
        // Only hidden nodes get the extra sound and the cached map-info bark. UpdateMapInfo is
        // found by scene search on each call.
        if (m_oConnectedTo.MapNodeType == eMapNodeType.Hidden)
        {
            SceneSingleton<SoundManager>.Instance.m_oMapHiddenNodeAppear.play(1, false);
            FindAnyObjectByType<UpdateMapInfo>().triggerCachedBark();

        }
    }

    public void playAppearNextConnection()
    {
        // Assumes the end node has at least one outgoing connection. Only the first one is
        // revealed.
        m_oConnectedTo.m_aoConnections[0].playOnAppearHOCEvents(false);
    }
    public void playOnDefaultHOCEvents()
    {
        m_bIsHighlighted = false;
        HOCUtils.playHOCEvents(m_oOnDefault, false);
    }
    public void playOnOptionHOCEvents()
    {
        m_bIsHighlighted = true;
        HOCUtils.playHOCEvents(m_oOnOption, false);
    }
    public void playOnEmptyHOCEvents()
    {
        m_bIsHighlighted = false;
        HOCUtils.playHOCEvents(m_oOnEmpty, false);
    }

    public void playOnEnterMapInfoHOCEvents()
    {
        HOCUtils.playHOCEvents(m_oOnEnterMapInfo, false);
    }

    public void playOnExitMapInfoHOCEvents()
    {
        HOCUtils.playHOCEvents(m_oOnExitMapInfo, false);
    }
}
