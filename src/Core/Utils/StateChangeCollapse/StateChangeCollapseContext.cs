/*
 * Batches state changes. While a scope opened with auto is alive, push stores each change under
 * its (target, kind) key, so a later change to the same key replaces the earlier one and only the
 * last one runs. When the outermost scope is disposed, or in LateUpdate if anything is left, flush
 * runs the stored changes once. Outside any scope, push runs the change at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StateChangeCollapse
{
    public class StateChangeCollapseContext : MonoBehaviour
    {
        public struct AutoScope : IDisposable
        {
            private StateChangeCollapseContext m_oContext;

            public AutoScope(StateChangeCollapseContext _oContext)
            {
                m_oContext = _oContext;
            }

            public void Dispose()
            {
                if (m_oContext != null)
                {
                    m_oContext.endScope();
                }
            }
        }

        private static StateChangeCollapseContext ms_oCollecting;
        private int m_iDepth;
        private Dictionary<(object, int), Action> m_dPending = new Dictionary<(object, int), Action>();

        public AutoScope auto()
        {
            m_iDepth++;
            // The context that most recently opened a scope receives every push, whichever object
            // pushes it.
            ms_oCollecting = this;
            return new AutoScope(this);
        }

        private void endScope()
        {
            // Nested scopes flush only when the outermost ends: going from depth 2 to 1 keeps
            // collecting, and going from 1 to 0 flushes.
            m_iDepth = Mathf.Max(0, m_iDepth - 1);
            if (m_iDepth == 0)
            {
                flush();
            }
        }

        public void flush()
        {
            if (ms_oCollecting == this && m_iDepth == 0)
            {
                ms_oCollecting = null;
            }
            // The values are copied and the table is cleared before any change runs, so the table
            // can be written to again while they run.
            List<Action> l_aoChanges = new List<Action>(m_dPending.Values);
            m_dPending.Clear();
            foreach (Action l_oChange in l_aoChanges)
            {
                l_oChange();
            }
        }

        private void LateUpdate()
        {
            if (m_iDepth == 0 && m_dPending.Count > 0)
            {
                flush();
            }
        }

        private void OnDestroy()
        {
            if (ms_oCollecting == this)
            {
                ms_oCollecting = null;
            }
        }

        public static void push(object _oTarget, int _iKind, Action _oChange)
        {
            if (_oTarget == null)
            {
                return;
            }
            // A registered context whose depth is 0 is ignored here, so the change runs
            // immediately.
            if (ms_oCollecting != null && ms_oCollecting.m_iDepth > 0)
            {
                ms_oCollecting.m_dPending[(_oTarget, _iKind)] = _oChange;
            }
            else
            {
                _oChange();
            }
        }
    }
}
