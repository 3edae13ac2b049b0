/*
 * Calls doStep on the nearest Step component on this object or its parents, and does nothing if
 * there is none.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class PlayStep : SkillTimedEvent
{
    public override void play()
    {
        base.play();
        Step oStep = GetComponentInParent<Step>();
        if(oStep != null)
        {
            oStep.doStep();
        }
    }
}
