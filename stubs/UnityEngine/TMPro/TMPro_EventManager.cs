// Stand-in for TMPro.TMPro_EventManager and FastAction: the text-changed event, raised when a TMP_Text's text changes.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public class FastAction<A>
    {
        private readonly List<Action<A>> m_aoDelegates = new List<Action<A>>();

        public void Add(Action<A> _oAction) { if (!m_aoDelegates.Contains(_oAction)) m_aoDelegates.Add(_oAction); }
        public void Remove(Action<A> _oAction) { m_aoDelegates.Remove(_oAction); }
        public void Call(A _oParam) { foreach (Action<A> l_oAction in m_aoDelegates.ToArray()) l_oAction(_oParam); }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }
}
