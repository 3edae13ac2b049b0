/*
 * Two event buses share this class. String-named parameterless events are kept per instance of the
 * singleton, and typed events are kept in a static table keyed by the argument type. Listeners are
 * combined into one multicast delegate per key, and triggering a key with no listeners does
 * nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class EventManager : Singleton<EventManager>
{
    private Dictionary<string, UnityAction> m_dEvents = new Dictionary<string, UnityAction>();
    private static Dictionary<Type, Delegate> ms_dEventsWithArgs = new Dictionary<Type, Delegate>();

    public void StartListening(string _sEvent, UnityAction _oListener)
    {
        UnityAction l_oEvent;
        // TryGetValue leaves null when the key is missing, and null + listener is just that
        // listener. Adding the same listener twice makes it run twice per trigger.
        m_dEvents.TryGetValue(_sEvent, out l_oEvent);
        m_dEvents[_sEvent] = l_oEvent + _oListener;
    }

    public void StopListening(string _sEvent, UnityAction _oListener)
    {
        UnityAction l_oEvent;
        if (m_dEvents.TryGetValue(_sEvent, out l_oEvent))
        {
            l_oEvent -= _oListener;
            // Removing the last listener drops the named entry, keeping the table to events that
            // still have listeners.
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

    public static void StartListening<T>(UnityAction<T> _oListener)
    {
        Delegate l_oEvent;
        ms_dEventsWithArgs.TryGetValue(typeof(T), out l_oEvent);
        ms_dEventsWithArgs[typeof(T)] = Delegate.Combine(l_oEvent, _oListener);
    }

    public static void StopListening<T>(UnityAction<T> _oListener)
    {
        Delegate l_oEvent;
        if (ms_dEventsWithArgs.TryGetValue(typeof(T), out l_oEvent))
        {
            // Once its last listener goes, the key stays with a null delegate;
            // TriggerEventsWithArgs checks for that.
            ms_dEventsWithArgs[typeof(T)] = Delegate.Remove(l_oEvent, _oListener);
        }
    }

    /// <summary>
    /// The key is the compile-time T, so triggering with a derived type does not reach listeners
    /// registered for its base type.
    /// </summary>
    public static void TriggerEventsWithArgs<T>(T _oArgs)
    {
        Delegate l_oEvent;
        if (ms_dEventsWithArgs.TryGetValue(typeof(T), out l_oEvent) && l_oEvent != null)
        {
            ((UnityAction<T>)l_oEvent)(_oArgs);
        }
    }
}
