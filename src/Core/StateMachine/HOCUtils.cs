/*
 * Plays TimedEvents found on a GameObject outside of any State's own timer. Each enabled event is
 * initialized, then either delayed by its m_fTime through a coroutine run on the event itself, or
 * played at once. The two link helpers forward to State.addState and State.removeState and skip
 * null arguments.
 */
using System.Collections;
using UnityEngine;

public static class HOCUtils
{
    public static void playHOCEvents(this GameObject _oEvents, bool _bIncludeChildren = true)
    {
        if (_oEvents == null)
        {
            return;
        }
        TimedEvent[] l_aoEvents = _bIncludeChildren ? _oEvents.GetComponentsInChildren<TimedEvent>() : _oEvents.GetComponents<TimedEvent>();
        for (int i = 0; i < l_aoEvents.Length; ++i)
        {
            TimedEvent l_oEvent = l_aoEvents[i];
            if (!l_oEvent.enabled)
            {
                continue;
            }
            l_oEvent.initialize();
            // A coroutine needs an active, enabled host. An event with a delay that is not active
            // and enabled is therefore played immediately, ignoring its delay.
            if (l_oEvent.m_fTime > 0f && l_oEvent.isActiveAndEnabled)
            {
                l_oEvent.StartCoroutine(playDelayed(l_oEvent));
            }
            else
            {
                l_oEvent.play();
            }
        }
    }

    private static IEnumerator playDelayed(TimedEvent _oEvent)
    {
        yield return new WaitForSeconds(_oEvent.m_fTime);
        // An event destroyed or disabled during the wait is not played.
        if (_oEvent != null && _oEvent.enabled)
        {
            _oEvent.play();
        }
    }

    public static void linkStates(State _oParent, State _oChild)
    {
        if (_oParent != null && _oChild != null)
        {
            _oParent.addState(_oChild);
        }
    }

    public static void unlinkStates(State _oParent, State _oChild)
    {
        if (_oParent != null && _oChild != null)
        {
            _oParent.removeState(_oChild);
        }
    }
}
