// Stand-in for UnityEngine.MonoBehaviour: script component with lifecycle messages (run by EngineLoop), coroutines and Invoke.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Of Unity's coroutine and Invoke members, this class has only StartCoroutine with an
    /// IEnumerator and StopAllCoroutines.
    /// </summary>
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

        public void StopAllCoroutines()
        {
            EngineLoop.stopCoroutines(this);
        }
    }
}
