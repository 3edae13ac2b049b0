// Stand-in for UnityEngine.MonoBehaviour: script component with lifecycle messages (run by EngineLoop), coroutines and Invoke.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator _oRoutine)
        {
            if (_oRoutine == null)
            {
                throw new NullReferenceException("StartCoroutine: no routine");
            }
            if (m_oGameObject == null || !m_oGameObject.activeInHierarchy || m_bDestroyed)
            {
                Debug.LogWarning("StartCoroutine: " + name + " is inactive");
                return null;
            }
            Coroutine l_oCoroutine = new Coroutine(this, _oRoutine);
            l_oCoroutine.step(Coroutine.ePhase.Update, true);
            if (!l_oCoroutine.m_bDone)
            {
                EngineLoop.ms_aoCoroutines.Add(l_oCoroutine);
            }
            return l_oCoroutine;
        }

        public Coroutine StartCoroutine(string _sMethodName, object _oValue = null)
        {
            MethodInfo l_oMethod = EngineLoop.findMethod(GetType(), _sMethodName, _oValue != null);
            if (l_oMethod == null)
            {
                Debug.LogError("StartCoroutine: no method " + _sMethodName);
                return null;
            }
            Coroutine l_oCoroutine = StartCoroutine((IEnumerator)l_oMethod.Invoke(this, _oValue != null ? new[] { _oValue } : null));
            if (l_oCoroutine != null)
            {
                l_oCoroutine.m_sMethodName = _sMethodName;
            }
            return l_oCoroutine;
        }

        public void StopCoroutine(Coroutine _oCoroutine)
        {
            if (_oCoroutine != null)
            {
                _oCoroutine.m_bDone = true;
            }
        }

        public void StopCoroutine(IEnumerator _oRoutine)
        {
            EngineLoop.ms_aoCoroutines.ForEach(c => { if (c.m_oOwner == this && c.m_aoStack.Count > 0 && c.m_aoStack.ToArray()[c.m_aoStack.Count - 1] == _oRoutine) c.m_bDone = true; });
        }

        public void StopCoroutine(string _sMethodName)
        {
            EngineLoop.ms_aoCoroutines.ForEach(c => { if (c.m_oOwner == this && c.m_sMethodName == _sMethodName) c.m_bDone = true; });
        }

        public void StopAllCoroutines()
        {
            EngineLoop.stopCoroutines(this);
        }

        public void Invoke(string _sMethodName, float _fTime)
        {
            EngineLoop.ms_aoInvokes.Add(new EngineLoop.Invocation { m_oOwner = this, m_sMethodName = _sMethodName, m_fDue = Time.time + _fTime, m_fRepeat = -1f });
        }

        public void InvokeRepeating(string _sMethodName, float _fTime, float _fRepeatRate)
        {
            EngineLoop.ms_aoInvokes.Add(new EngineLoop.Invocation { m_oOwner = this, m_sMethodName = _sMethodName, m_fDue = Time.time + _fTime, m_fRepeat = _fRepeatRate });
        }

        public void CancelInvoke()
        {
            EngineLoop.ms_aoInvokes.RemoveAll(i => i.m_oOwner == this);
        }

        public void CancelInvoke(string _sMethodName)
        {
            EngineLoop.ms_aoInvokes.RemoveAll(i => i.m_oOwner == this && i.m_sMethodName == _sMethodName);
        }

        public bool IsInvoking()
        {
            return EngineLoop.ms_aoInvokes.Exists(i => i.m_oOwner == this);
        }

        public bool IsInvoking(string _sMethodName)
        {
            return EngineLoop.ms_aoInvokes.Exists(i => i.m_oOwner == this && i.m_sMethodName == _sMethodName);
        }

        public static void print(object _oMessage)
        {
            Debug.Log(_oMessage);
        }
    }
}
