/*
 * Events the map party carries while travelling to a destination node: the party calls
 * onPartyMoving as it moves, polls isPartyStopping, and calls onPartyStopped when it halts. The
 * base keeps two flags. m_bHasStopped is set by the base onPartyStopped and never cleared here.
 * m_bIsStopped is set by the subclasses and cleared by onMoveResumed. An arc event only stops the
 * party if an arc node was found while moving, while a treasure event also writes the stop into
 * run save data.
 */
using UnityEngine;

public abstract class MapPartyEvent
{
    protected bool m_bIsStopped;
    protected bool m_bHasStopped;

    protected MapNode m_oNodeDestiny;


    public MapPartyEvent(MapNode _oNodeDestiny)
    {
        m_oNodeDestiny = _oNodeDestiny;
    }
    public abstract void onPartyMoving();
    

    public virtual void onPartyStopped()
    {
        m_bHasStopped = true;
    }

    /// <summary>
    /// Returns false once this event has stopped or the run save already records a party stop, so a
    /// stop fires at most once per event.
    /// </summary>
    public virtual bool isPartyStopping()
    {
        return (!m_bHasStopped && !DataManager.SaveDataRun.m_bPartyStopped);
    }

    /// <summary>
    /// True only while neither flag is set, and m_bHasStopped stays true after the first stop.
    /// </summary>
    public bool isMoveResumed()
    {
        return !m_bHasStopped && !m_bIsStopped;
    }

    public void onMoveResumed()
    {
        m_bIsStopped = false;
    }
}


public class ArcNodeMapPartyEvent : MapPartyEvent
{
    private ArcNode m_oArcNode;

    public ArcNodeMapPartyEvent(MapNode _oNodeDestiny) : base (_oNodeDestiny) { }

    public override bool isPartyStopping()
    {
        // A null arc node means nothing was found on the path, so the party keeps moving.
        return m_oArcNode != null && base.isPartyStopping();
    }

    public override void onPartyMoving()
    {
    		// Re-queried on every moving tick, so the result reflects the latest check and can go
    		// back to null.
    		m_oArcNode = StateMachineSingleton<MapManager>.Instance.checkFixedArcNodes();
    }

    /// <summary>
    /// Needs m_oArcNode to be non-null. It places the arc icon at the party's stopping position,
    /// parents it to the current node, and registers it for removal when a new map is made. It also
    /// stores the position and arc type in run data.
    /// </summary>
    public void instantiateIconMiddlePath()
    {
        Vector3 vPos = StateMachineSingleton<MapManager>.Instance.m_oMapParty.getStoppingPosition();
        Transform oParent = StateMachineSingleton<MapManager>.Instance.CurrentNode.transform;
        GameObject oTempArcCrystal = StateMachineSingleton<MapManager>.Instance.ArcNodesController.instantiateIcon(m_oArcNode.Type, vPos, oParent);
        StateMachineSingleton<MapManager>.Instance.m_aoObjectsToRemoveOnGenerateNewMap.Add(oTempArcCrystal);
        DataManager.SaveDataRun.m_vSpecialNodePosition = vPos;
        DataManager.SaveDataRun.m_eSpecialNodeArc = m_oArcNode.Type;
    }

    public override void onPartyStopped()
    {
        base.onPartyStopped();
        m_bIsStopped = true;
    }


    //GETTERS
    public ArcNode ArcNode => m_oArcNode;
}


public class TreasureMapPartyEvent : MapPartyEvent
{
		public TreasureMapPartyEvent( MapNode _oNodeDestiny ) : base (_oNodeDestiny) {}

		public override void onPartyMoving()
		{

		}

		public override void onPartyStopped()
		{
        base.onPartyStopped();
        m_bIsStopped = true;
    				// After this save flag is set, isPartyStopping returns false for every event
    				// until something else clears it.
    				DataManager.SaveDataRun.m_bPartyStopped = true;
		}
}
