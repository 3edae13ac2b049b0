/*
 * Moves the party marker from the current map node toward a chosen node through a small state
 * machine. It accelerates along a curve, cruises at top speed, decelerates over the distance it
 * took to accelerate, then snaps onto the node. movePartyTo starts a trip, picks a treasure or
 * arc-node event and enters acceleration. update, which the owner must call because it is not
 * Unity's Update message, runs the handler for the current state. The event can halt the party
 * partway and later resume it. On arrival the travelled connection is marked visited and
 * MapManager's current node advances.
 */
using UnityEngine;
using UnityEngine.UI;


public class MapParty : MonoBehaviour
{
    /// <summary>
    /// Start of the trip, taken from the current node rather than the marker; direction, progress
    /// and stop distances are all measured from it.
    /// </summary>
    private Vector2 m_vInitialPos;
    /// <summary>
    /// Marker position when acceleration began, used to measure how far the party went before
    /// reaching full speed.
    /// </summary>
    private Vector2 m_vAcceleratingInitialPosition;
    private MapNode m_oNodeDestiny;

    [SerializeField] private Image m_oIcon;
    /// <summary>
    /// Straight-line distance from the current node to the destination when the trip starts; the
    /// stop-distance getters scale it.
    /// </summary>
    private float m_fStopDistance;
    private eState m_eState = eState.Idle;
    public MapPartyEvent m_oEvent;

    [SerializeField] private float m_fPercentageDistanceToFirstStop;
    [SerializeField] private float m_fPercentageDistanceToSecondStop;
    [SerializeField] private float m_fPercentageDistanceToInstantiateNode;

    [SerializeField] private float m_fMaxSpeed;
    [SerializeField] private float m_fMinSpeed;
    [SerializeField] private float m_fAccelerationDuration;
    [SerializeField] private AnimationCurve m_oMovementCurve;


    [HideInInspector] public bool m_bArcNodeNeedsToDisapear;
    [HideInInspector] public float m_fTime;
    [HideInInspector] public float m_fProgress;

    /// <summary>
    /// Distance covered while accelerating. Cruising switches to deceleration once the destination
    /// is closer than this, so slowing down takes about as long a stretch as speeding up.
    /// </summary>
    private float m_fDistanceToMaxSpeed;
    private bool m_bNeedsToStopAgain;
    public bool m_bHasPartyStopped;

#region GENERIC
    void OnEnable()
    {
        m_oIcon.sprite = SceneSingleton<ContentManager>.Instance.m_oCrystal.m_oCrystal.CurrentCrystalMapSprite;
        EventManager.Instance.StartListening("exit_run", resetVariables);
    }

    void OnDisable()
    {
        transitionTo(eState.Idle);
        // The transition to Idle above still runs; only unsubscribing is skipped when the event
        // manager is gone.
        if (EventManager.isNull())
        {
            return;
        }
        EventManager.Instance.StopListening("exit_run", resetVariables);
    }
    
    private void resetVariables()
    {
        m_oNodeDestiny = null;
        m_fTime = 0.0f;
        m_bArcNodeNeedsToDisapear = false;
        transitionTo(eState.Idle);
    }
    public void movePartyTo(MapNode _oNode)
    {
        var isAnyTreasure = StateMachineSingleton<MapManager>.Instance.MapInfoController.isAnyTreasure(_oNode);

        m_fProgress = 0.0f;

        // Re-targeting the same node keeps m_bHasPartyStopped as it was; a new destination clears
        // it.
        if (m_oNodeDestiny != _oNode)
        {
            m_bHasPartyStopped = false;
        }
        m_oNodeDestiny = _oNode;

        m_vInitialPos = StateMachineSingleton<MapManager>.Instance.CurrentNode.transform.position;

        m_fStopDistance = Utils.distance(StateMachineSingleton<MapManager>.Instance.CurrentNode.transform.position, m_oNodeDestiny.transform.position);
        
        if (isAnyTreasure)
        {
            m_oEvent = new TreasureMapPartyEvent(_oNode);
        }
        else
        {
            m_oEvent = new ArcNodeMapPartyEvent(_oNode);
        }
        
        m_oEvent.onPartyMoving();
        
        // Entering acceleration also records the marker's position in
        // m_vAcceleratingInitialPosition and zeroes m_fTime.
        transitionTo(eState.PartyAccelerating);

        highlightOnlyCurrentTravelledConnection(_oNode);

        SceneSingleton<ManagementUI>.Instance.m_oTeamButton.disable();
    }

    private void highlightOnlyCurrentTravelledConnection(MapNode _oNode)
    {
        var connections = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_aoConnections.Count;
        for (int i = 0; i < connections; i++)
        {
            var connection = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_aoConnections[i];
            
            // Connections are compared by row only, so every connection ending in the target's
            // row, the travelled one included, is left as it is.
            if (connection.FinalMapNode.m_iRow != _oNode.m_iRow)
            {
                connection.playOnUnvisitHOCEvents();
            }
        }
    }
#endregion GENERIC

#region SPEED_MOVEMENT
    void handlePartyAccelerating()
    {
        m_fTime += Time.deltaTime;

        // Normalized time clamped to 0..1. For example, with m_fAccelerationDuration 0.5 and 0.2 s
        // elapsed, the curve is sampled at 0.4 and that value is scaled by m_fMaxSpeed.
        float time = m_fTime / m_fAccelerationDuration;
        if (time > 1f)
        {
            time = 1f;
        }

        // Direction comes from the trip start, not from the marker, so every step moves along the
        // same line.
        Vector3 vDir = (m_oNodeDestiny.transform.position - (Vector3)m_vInitialPos).normalized;
        
        float fSpeed = m_fMaxSpeed * m_oMovementCurve.Evaluate(time);
        transform.position += fSpeed * vDir * Time.deltaTime;

        updateProgress();
        
        if (time == 1f)
        {
            m_fTime = 0.0f;

            m_fDistanceToMaxSpeed = Vector2.Distance(transform.position.xy(), m_vAcceleratingInitialPosition);
            transitionTo(eState.PartyMoving);
        }

        checkForEvents();
    }

    void handlePartyConstantMovement()
    {
        Vector3 vDir = (m_oNodeDestiny.transform.position - (Vector3)m_vInitialPos).normalized;

        // Cruising speed is the curve's end value times m_fMaxSpeed, matching the speed reached at
        // the end of acceleration.
        float fSpeed = m_fMaxSpeed * m_oMovementCurve.Evaluate(1.0f);
        transform.position += fSpeed * vDir * Time.deltaTime;

        updateProgress();

        // Example: if acceleration covered 2 units, deceleration begins once the node is less than
        // 2 units away.
        if (Vector2.Distance(m_oNodeDestiny.transform.position.xy(), transform.position.xy()) < m_fDistanceToMaxSpeed)
        {
            m_fTime = 0.0f;
            transitionTo(eState.PartYDesaccelerating);
        }
        
        checkForEvents();
    }

    void handlePartyDesccelerating()
    {
        m_fTime += Time.deltaTime;

        float time = m_fTime / m_fAccelerationDuration;
        if (time > 1f)
        {
            time = 1f;
        }

        Vector3 vDir = (m_oNodeDestiny.transform.position - (Vector3)m_vInitialPos).normalized;
        
        // The curve is read backwards, so speed falls along the same shape it rose. m_fMinSpeed
        // floors it, so the marker still reaches the node if the curve ends at zero.
        float fSpeed = m_fMaxSpeed * m_oMovementCurve.Evaluate(1.0f - time);
        if (fSpeed < m_fMinSpeed)
        {
            fSpeed = m_fMinSpeed;
        }
        
        transform.position += fSpeed * vDir * Time.deltaTime;

        updateProgress();

        Vector3 vNewDir = (m_oNodeDestiny.transform.position - transform.position).normalized;

        float fNewDistance = Vector2.Distance(m_oNodeDestiny.transform.position.xy(), transform.position.xy());
        
        // Overshoot test: once the marker passes the node, the direction to it flips sign on an
        // axis. Example: when travelling along +x, passing the node makes the new x component
        // negative, so arrival is forced.
        bool isSameDirection = Mathf.Sign(vNewDir.x) == Mathf.Sign(vDir.x) && Mathf.Sign(vNewDir.y) == Mathf.Sign(vDir.y);
        
        if (Utils.approximately(fNewDistance, 0.01f) || !isSameDirection)
        {
            m_fTime = 0.0f;

            transform.position = m_oNodeDestiny.transform.position;
            // Progress is set before transitionTo so the time module receives 1 for the finished
            // trip.
            m_fProgress = 1.0f;
            transitionTo(eState.Idle);

            // Must run before setCurrentNode, because it searches the connections of the node the
            // party is leaving.
            setTravelledConnectionToVisitted();

            StateMachineSingleton<MapManager>.Instance.setCurrentNode(m_oNodeDestiny);
        }
    }
    
    void checkForEvents()
    {
        // Distance is measured from the trip start, so the stop triggers once the marker is
        // farther along than getFirstStopDistance. Deceleration does not call this check.
        float distance = Vector2.Distance(transform.position.xy(), m_vInitialPos);

        if (m_oEvent.isPartyStopping() && distance > getFirstStopDistance())
        {
            m_bNeedsToStopAgain = true;
            transitionTo(eState.PartyStopped);
        }
    }
#endregion SPEED_MOVEMENT


#region CONSTANT_MOVEMENT

    /// <summary>
    /// Time advances scaled by MapManager's m_fVelocityParty, and the raw curve value is used as
    /// speed without m_fMaxSpeed. The move ends within 0.1 units of the node or when the direction
    /// to it changes.
    /// </summary>
    void handlePartyMoving()
    {
        m_fTime += Time.deltaTime * StateMachineSingleton<MapManager>.Instance.m_fVelocityParty;

        float time = m_fTime / m_fAccelerationDuration;
        if (time > 1f)
        {
            time = 1f;
        }

        Vector3 vDir = (m_oNodeDestiny.transform.position - (Vector3)m_vInitialPos).normalized;
        
        var speed = m_oMovementCurve.Evaluate(time);

        transform.position += speed * vDir * Time.deltaTime;
        
        float fDistance = Vector3.Distance(transform.position, m_oNodeDestiny.transform.position);

        Vector3 vNewDir = (m_oNodeDestiny.transform.position - transform.position).normalized;
        
        // Unity's Vector3 equality is approximate, so stepping past the node, which reverses the
        // direction, ends the move.
        if (fDistance > 0.1f && vNewDir == vDir)
        {
            return;
        }
        
        transitionTo(eState.Idle);

        transform.position = m_oNodeDestiny.transform.position;
        setTravelledConnectionToVisitted();

        StateMachineSingleton<MapManager>.Instance.setCurrentNode(m_oNodeDestiny);
    }

#endregion CONSTANT_MOVEMENT

    private void setTravelledConnectionToVisitted()
    {
        int connections = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_aoConnections.Count;
        for (int i = 0; i < connections; i++)
        {
            MapConnection connection = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_aoConnections[i];
            if (connection.InitialMapNode != StateMachineSingleton<MapManager>.Instance.CurrentNode || connection.FinalMapNode != m_oNodeDestiny)
            {
                continue;
            }

            connection.playOnVisitHOCEvents();
            break;
        }
    }
    
    void handlePartyStopped()
    {
        // Entering PartyStopped zeroes m_fTime, so this countdown only runs if the public m_fTime
        // is set after the stop. Otherwise the party waits for the event to resume it.
        if (m_oEvent is ArcNodeMapPartyEvent && m_fTime > 0f)
        {
            m_fTime -= Time.deltaTime;

            if (m_fTime <= 0f)
            {
                m_fTime = 0f;
                transitionTo(eState.PartyAccelerating);
            }
        }
        else
        {
            if (m_oEvent.isMoveResumed())
            {
                // Resumes straight into cruising at full speed, not into acceleration.
                transitionTo(eState.PartyMoving);
                m_oEvent.onMoveResumed();
                
                SceneSingleton<ManagementUI>.Instance.m_oTeamButton.disable();

            }
        }
    }

    void initPartyStopped()
    {
        m_bHasPartyStopped = true;
        m_oEvent.onPartyStopped();
    }

    /// <summary>
    /// Every transition zeroes m_fTime. Every state except PartyMoving also pushes the current
    /// progress to the time module.
    /// </summary>
    public void transitionTo(eState _eState)
    {
        m_eState = _eState;
        m_fTime = 0.0f;

        switch (m_eState)
        {
            case eState.PartyAccelerating:
            {
                m_vAcceleratingInitialPosition = transform.position;
            }
                break;
            case eState.PartyStopped:
            {
                initPartyStopped();
            }
                break;

        }
        
        if(_eState != eState.PartyMoving)
            SceneSingleton<ManagementUI>.Instance.updateTimeModule(false, m_fProgress);
    }

    public void update()
    {
        // Idle, Finished and Waiting have no handler, so the marker stays where it is in those
        // states.
        switch (m_eState)
        {

            case eState.PartyMoving:
            {
                handlePartyConstantMovement();
            }
                break;

            case eState.PartyAccelerating:
            {
                handlePartyAccelerating();
            }
                break;

            case eState.PartYDesaccelerating:
            {
                handlePartyDesccelerating();
            }
                break;
                
            case eState.PartyStopped:
            {
                handlePartyStopped();
            }
                break;

        }
    }

    public void loadNode()
    {
        
        var sceneName = m_oNodeDestiny.SceneName;
        // Hidden variants drop everything from the last underscore, so for example Cave_hidden
        // loads Cave.
        if (sceneName.Contains("_hidden"))
        {
            sceneName = sceneName.Substring(0, sceneName.LastIndexOf("_"));
        }
        
        // The scene is saved against the node's index before the destination is cleared.
        DataManager.SaveDataRun.m_asAssignedScenesMapNode.Add(new MapNodeIDAndSceneName(m_oNodeDestiny.m_iIndexInMap, sceneName));

        m_oNodeDestiny = null;

        SceneSingleton<GameplayManager>.Instance.loadNode(sceneName);
    }


    public void updateProgress()
    {
        float distancePassed = Vector2.Distance(transform.position.xy(), m_vInitialPos);
        float distanceTravelable = Vector2.Distance(m_vInitialPos, m_oNodeDestiny.transform.position.xy());

        // Fraction of the trip covered: 4 units out of 10 gives 0.4. It is not clamped, and is set
        // to exactly 1 only on arrival from deceleration.
        m_fProgress = distancePassed / distanceTravelable;
    }
    
    public Vector3 getStoppingPosition()
    {
        var oCurrentNode = StateMachineSingleton<MapManager>.Instance.CurrentNode;
        var vDir = (m_oNodeDestiny.transform.position - oCurrentNode.transform.position).normalized;

        // Example: nodes 10 units apart with a fraction of 0.3 give a point 3 units from the
        // current node toward the destination.
        var fDistance = Utils.distance(m_oNodeDestiny.transform.position, oCurrentNode.transform.position) * m_fPercentageDistanceToInstantiateNode;
        return oCurrentNode.transform.position + (vDir * fDistance);
    }

    //GETTERS AND SETTERS
    public MapNode NodeDestiny => m_oNodeDestiny;

    public Vector2 getInitialPosition()
    {
        return m_vInitialPos;
    }

    public float getFirstStopDistance()
    {
        // Arc-node trips stop at a fixed fraction of the trip. Other events use the current
        // between-nodes event's trigger threshold when one exists, otherwise the full trip length.
        if (m_oEvent is ArcNodeMapPartyEvent)
        {
            return m_fStopDistance * m_fPercentageDistanceToFirstStop;
        }
        
        var oBetweenNodesEvent = StateMachineSingleton<MapManager>.Instance.MapInfoController.getCurrentBetweenMapNodesEvent();
        if (oBetweenNodesEvent != null)
        {
            return oBetweenNodesEvent.getTriggerThreshold();
        }

        return m_fStopDistance;
    }
    public float getSecondStopDistance()
    {
        if (m_oEvent is ArcNodeMapPartyEvent)
        {
            return m_fStopDistance * m_fPercentageDistanceToSecondStop;
        }
        // Non-arc events use half the trip length.
        return 0.5f * m_fStopDistance;
    }

    public bool isMoving()
    {
        return m_eState == eState.PartyMoving;
    }
    
    public bool isStopped()
    {
        return m_eState == eState.PartyStopped;
    }

    public bool isIdle()
    {
        return m_eState == eState.Idle;
    }

    public Vector3 getMovementDirection()
    {
        return (m_oNodeDestiny.transform.position - (Vector3)m_vInitialPos).normalized;
    }
    
    public enum eState
    {
        Idle,

        PartyAccelerating,
        PartyMoving,
        PartYDesaccelerating,
        PartyStopped,

        Finished,
        Waiting
    }

}
