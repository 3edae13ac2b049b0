// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): plain listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 _oArg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added from code are kept. Unity's UnityEvent also stores persistent
        /// listeners set in the inspector and calls them on Invoke, but this stub has none.
        /// </summary>
        [NonSerialized] internal List<Delegate> m_aoListeners = new List<Delegate>();

        protected void add(Delegate _oListener)
        {
            if (_oListener != null)
            {
                listeners.Add(_oListener);
            }
        }

        protected void remove(Delegate _oListener)
        {
            int l_iIndex = listeners.LastIndexOf(_oListener);
            if (l_iIndex >= 0)
            {
                listeners.RemoveAt(l_iIndex);
            }
        }

        protected List<Delegate> listeners => m_aoListeners ?? (m_aoListeners = new List<Delegate>());

        protected Delegate[] snapshot() => listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction _oCall) => add(_oCall);
        public void RemoveListener(UnityAction _oCall) => remove(_oCall);

        public void Invoke()
        {
            foreach (Delegate l_oListener in snapshot()) ((UnityAction)l_oListener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> _oCall) => add(_oCall);
        public void RemoveListener(UnityAction<T0> _oCall) => remove(_oCall);

        public void Invoke(T0 _oArg0)
        {
            foreach (Delegate l_oListener in snapshot()) ((UnityAction<T0>)l_oListener)(_oArg0);
        }
    }
}
