/*
 * Routes an action outcome to one of three configurable event objects. setEntity picks the hit,
 * miss or dodge object by result, points its SetFX children whose spawn point names actionTarget
 * at the affected entity, then plays the events. playOnHit plays the hit events without any
 * retargeting.
 */
using UnityEngine;

[System.Serializable]
public class ActionEvents
{
    public GameObject m_oOnHitEvents;
    public GameObject m_oOnDodgeEvents;
    public GameObject m_oOnMissEvents;
    /// <summary>
    /// A null slot for the given result, or a result outside these three, does nothing.
    /// </summary>
    public void setEntity(GameEntity _oTarget, eActionResult _eActionResult)
    {
        if (_eActionResult == eActionResult.HIT)
        {
            if (m_oOnHitEvents != null)
            {
                applyEventToTarget(m_oOnHitEvents, _oTarget);
            }
        }
        else if (_eActionResult == eActionResult.MISS)
        {
            if (m_oOnMissEvents != null)
            {
                applyEventToTarget(m_oOnMissEvents, _oTarget);
            }
        }
        else if (_eActionResult == eActionResult.DODGE)
        {
            if (m_oOnDodgeEvents != null)
            {
                applyEventToTarget(m_oOnDodgeEvents, _oTarget);
            }
        }
    }

    private void applyEventToTarget(GameObject _o, GameEntity _oTarget)
    {
        SetFX[] aoSetFX = _o.GetComponentsInChildren<SetFX>();
        if (aoSetFX.Length != 0)
        {
            for (int i = 0; i < aoSetFX.Length; i++)
            {
                // Only effects anchored to the action target are retargeted; all other SetFX
                // children keep their configured spawn point.
                if (aoSetFX[i].m_sSpawnPoint.Contains("actionTarget"))
                {
                    aoSetFX[i].m_oActionTarget = _oTarget;
                }
            }
        }

        HOCUtils.playHOCEvents(_o, false);
    }

    public void playOnHit()
    {
        if(m_oOnHitEvents != null)
        {
            HOCUtils.playHOCEvents(m_oOnHitEvents, false);
        }
    }
}
