/*
 * Drives the party's first movement leg in two phases. In update, it first waits until the party
 * is farther from its initial position than its first-stop distance. It then triggers the current
 * between-nodes event's animation and waits that event's waiting time before finishing. If there
 * is no event, it finishes as soon as the distance is passed.
 */
using UnityEngine;

public class MapArcNodeMoveFirstPart : Behavior
{
    private MapParty m_oMapParty;
    private float m_fTime;
    private BetweenNodesMapInfoEvent m_oEvent;

    public override void activate()
    {
        base.activate();
        this.m_oMapParty = StateMachineSingleton<MapManager>.Instance.m_oMapParty;
        if (this.m_oMapParty.m_bHasPartyStopped)
        {
            this.m_bFinished = true;
        }
        // The value -1 marks the moving phase. Once the trigger fires, a real timestamp replaces
        // it and switches update to the waiting phase.
        this.m_fTime = -1f;
        this.m_oEvent = StateMachineSingleton<MapManager>.Instance.MapInfoController.getCurrentBetweenMapNodesEvent();
    }

    public override void update()
    {
        base.update();

        if(this.m_fTime == -1)
        {
            this.updateMovement();
        }
        else
        {
            if(Time.time - this.m_fTime > this.m_oEvent.getWaitingTime())
            {
                this.m_bFinished = true;
            }
        }
    }


    private void updateMovement()
    {
        // Example: with initial position (0,0) and a first-stop distance of 3, the trigger fires
        // on the first update where the party is more than 3 units away.
        if (Vector2.Distance(Utils.xy(this.m_oMapParty.transform.position), this.m_oMapParty.getInitialPosition()) > this.m_oMapParty.getFirstStopDistance())
        {
            if (this.m_oEvent != null)
            {
                this.m_fTime = Time.time;
                this.m_oEvent.triggerAnimation();
            }
            else
            {
                this.m_bFinished = true;
            }
        }
    }
}
