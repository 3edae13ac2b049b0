// Stand-in for UnityEngine.Coroutine and the yield instructions the game uses (WaitForSeconds, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum ePhase { Update, EndOfFrame }

        internal MonoBehaviour m_oOwner;
        internal Stack<IEnumerator> m_aoStack = new Stack<IEnumerator>();
        internal object m_oWait;
        internal float m_fWaitUntil;
        internal bool m_bDone;
        internal int m_iYieldFrame = -1;

        internal Coroutine(MonoBehaviour _oOwner, IEnumerator _oRoutine)
        {
            m_oOwner = _oOwner;
            m_aoStack.Push(_oRoutine);
        }

        bool isWaiting(ePhase _ePhase)
        {
            switch (m_oWait)
            {
                case null:
                    return _ePhase != ePhase.Update;
                case WaitForSeconds _:
                    return _ePhase != ePhase.Update || Time.time < m_fWaitUntil;
                case Coroutine l_oOther:
                    return !l_oOther.m_bDone;
                case AsyncOperation l_oOperation:
                    return !l_oOperation.isDone;
                // Any other yielded object is treated like null and resumes in the next frame's
                // Update phase, whereas Unity gives yield instructions such as WaitForEndOfFrame
                // and WaitForFixedUpdate their own timing.
                default:
                    return _ePhase != ePhase.Update;
            }
        }

        internal void step(ePhase _ePhase, bool _bFirst)
        {
            if (m_bDone || (!_bFirst && (isWaiting(_ePhase) || (_ePhase == ePhase.Update && m_iYieldFrame == Time.frameCount))))
            {
                return;
            }
            m_oWait = null;
            while (!m_bDone && m_aoStack.Count > 0)
            {
                IEnumerator l_oTop = m_aoStack.Peek();
                bool l_bMoved;
                try
                {
                    l_bMoved = l_oTop.MoveNext();
                }
                catch (Exception l_oException)
                {
                    EngineLoop.report(l_oException);
                    m_bDone = true;
                    return;
                }
                if (!l_bMoved)
                {
                    m_aoStack.Pop();
                    continue;
                }
                object l_oCurrent = l_oTop.Current;
                if (l_oCurrent is IEnumerator l_oNested)
                {
                    m_aoStack.Push(l_oNested);
                    continue;
                }
                m_oWait = l_oCurrent;
                m_iYieldFrame = Time.frameCount;
                if (l_oCurrent is WaitForSeconds l_oSeconds)
                {
                    m_fWaitUntil = Time.time + l_oSeconds.m_fSeconds;
                }
                if (l_oCurrent is Coroutine l_oOther && l_oOther.m_bDone)
                {
                    continue;
                }
                return;
            }
            m_bDone = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_fSeconds;

        public WaitForSeconds(float _fSeconds)
        {
            m_fSeconds = _fSeconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_bDone;

        public bool isDone => m_bDone;
        public bool allowSceneActivation { get; set; } = true;

        internal void finish()
        {
            m_bDone = true;
        }
    }
}
