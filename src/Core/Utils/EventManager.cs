using System.Collections.Generic;
using UnityEngine.Events;

public class EventManager : Singleton<EventManager>
{
    private Dictionary<string, UnityAction> m_dEvents = new Dictionary<string, UnityAction>();

    public void StartListening(string _sEvent, UnityAction _oListener)
    {
        UnityAction l_oEvent;
        m_dEvents.TryGetValue(_sEvent, out l_oEvent);
        m_dEvents[_sEvent] = l_oEvent + _oListener;
    }

    public void StopListening(string _sEvent, UnityAction _oListener)
    {
        UnityAction l_oEvent;
        if (m_dEvents.TryGetValue(_sEvent, out l_oEvent))
        {
            l_oEvent -= _oListener;
            if (l_oEvent == null)
            {
                m_dEvents.Remove(_sEvent);
            }
            else
            {
                m_dEvents[_sEvent] = l_oEvent;
            }
        }
    }

    public void TriggerEvent(string _sEvent)
    {
        UnityAction l_oEvent;
        if (m_dEvents.TryGetValue(_sEvent, out l_oEvent) && l_oEvent != null)
        {
            l_oEvent();
        }
    }

    // Footstep and arc-selection signals: nothing in the project listens for them, so there is no one to hand them to
    public static void TriggerEventsWithArgs<T>(T _oArgs)
    {
    }
}
