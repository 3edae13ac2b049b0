// Stand-in for UnityEngine.Coroutine and the yield instructions (WaitForSeconds, WaitUntil, WaitWhile, WaitForEndOfFrame ...).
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
        internal string m_sMethodName;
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
                case WaitForEndOfFrame _:
                    return _ePhase != ePhase.EndOfFrame;
                case WaitForSeconds _:
                    return _ePhase != ePhase.Update || Time.time < m_fWaitUntil;
                case CustomYieldInstruction l_oCustom:
                    return _ePhase != ePhase.Update || l_oCustom.keepWaiting;
                case Coroutine l_oOther:
                    return !l_oOther.m_bDone;
                case AsyncOperation l_oOperation:
                    return !l_oOperation.isDone;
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
                if (l_oCurrent is IEnumerator l_oNested && !(l_oCurrent is CustomYieldInstruction))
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

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_fUntil = -1f;

        public WaitForSecondsRealtime(float _fTime)
        {
            waitTime = _fTime;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_fUntil < 0f)
                {
                    m_fUntil = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < m_fUntil)
                {
                    return true;
                }
                m_fUntil = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        Func<bool> m_oPredicate;

        public WaitUntil(Func<bool> _oPredicate)
        {
            m_oPredicate = _oPredicate;
        }

        public override bool keepWaiting => !m_oPredicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        Func<bool> m_oPredicate;

        public WaitWhile(Func<bool> _oPredicate)
        {
            m_oPredicate = _oPredicate;
        }

        public override bool keepWaiting => m_oPredicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action m_oOnComplete;
        bool m_bDone;

        public bool isDone => m_bDone;
        public float progress => m_bDone ? 1f : (allowSceneActivation ? 0f : 0.9f);
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void finish()
        {
            m_bDone = true;
            completed?.Invoke(this);
        }
    }
}
