// The engine's frame loop (no Unity counterpart): object registry, lifecycle messages, coroutines, end-of-frame destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnTransformParentChanged;
            public int m_iOrder;
        }

        /// <summary>
        /// Each frame advances time by exactly this amount, whereas Unity's Time.deltaTime follows
        /// the real time each frame took.
        /// </summary>
        public const float FRAME_DELTA = 1f / 60f;

        internal static List<GameObject> ms_aoGameObjects = new List<GameObject>();
        internal static List<Object> ms_aoAssets = new List<Object>();
        internal static List<MonoBehaviour> ms_aoBehaviours = new List<MonoBehaviour>();
        internal static List<Object> ms_aoPendingDestroy = new List<Object>();
        internal static List<(Object, float)> ms_aoDelayedDestroy = new List<(Object, float)>();
        internal static List<Coroutine> ms_aoCoroutines = new List<Coroutine>();
        internal static int ms_iSuppressLifecycle;
        static Dictionary<Type, Messages> ms_dMessages = new Dictionary<Type, Messages>();
        static bool ms_bBehavioursSorted = true;

        public static List<Exception> exceptions { get; } = new List<Exception>();

        public static void reset()
        {
            foreach (GameObject l_oGameObject in rootTransforms().Select(t => t.gameObject).ToArray())
            {
                destroyNow(l_oGameObject);
            }
            foreach (Object l_oAsset in ms_aoAssets.ToArray())
            {
                destroyNow(l_oAsset);
            }
            ms_aoGameObjects.Clear();
            ms_aoAssets.Clear();
            ms_aoBehaviours.Clear();
            ms_aoPendingDestroy.Clear();
            ms_aoDelayedDestroy.Clear();
            ms_aoCoroutines.Clear();
            exceptions.Clear();
            ms_iSuppressLifecycle = 0;
            Time.reset();
            Input.reset();
            SceneManager.reset();
            Application.reset();
        }

        public static void runFrames(int _iCount)
        {
            for (int i = 0; i < _iCount; i++)
            {
                runFrame();
            }
        }

        public static void hold(params string[] _asNames)
        {
            Input.holdNext(_asNames);
        }

        public static void runFrame()
        {
            Input.beginFrame();
            Time.advance(FRAME_DELTA);
            SceneManager.processPending();
            runStarts();
            // With a constant frame delta this runs the fixed steps that fit into the frame, and
            // the small tolerance keeps float rounding from dropping a step that lands exactly on
            // the frame time.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                callOnAll(m => m.FixedUpdate);
            }
            callOnAll(m => m.Update);
            runCoroutines(Coroutine.ePhase.Update);
            callOnAll(m => m.LateUpdate);
            runCoroutines(Coroutine.ePhase.EndOfFrame);
            endOfFrame();
        }

        // Reflection

        static MethodInfo message(Type _oType, string _sName)
        {
            for (Type l_oType = _oType; l_oType != null && l_oType != typeof(MonoBehaviour) && l_oType != typeof(ScriptableObject); l_oType = l_oType.BaseType)
            {
                MethodInfo l_oMethod = l_oType.GetMethod(_sName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (l_oMethod != null)
                {
                    return l_oMethod;
                }
            }
            return null;
        }

        static Messages messages(Type _oType)
        {
            if (!ms_dMessages.TryGetValue(_oType, out Messages l_oMessages))
            {
                l_oMessages = new Messages();
                foreach (FieldInfo l_oField in typeof(Messages).GetFields().Where(f => f.FieldType == typeof(MethodInfo)))
                {
                    l_oField.SetValue(l_oMessages, message(_oType, l_oField.Name));
                }
                DefaultExecutionOrder l_oOrder = (DefaultExecutionOrder)Attribute.GetCustomAttribute(_oType, typeof(DefaultExecutionOrder), true);
                l_oMessages.m_iOrder = l_oOrder != null ? l_oOrder.order : 0;
                ms_dMessages[_oType] = l_oMessages;
            }
            return l_oMessages;
        }

        internal static void report(Exception _oException)
        {
            if (_oException is TargetInvocationException && _oException.InnerException != null)
            {
                _oException = _oException.InnerException;
            }
            exceptions.Add(_oException);
            Debug.LogException(_oException);
        }

        static object call(object _oTarget, MethodInfo _oMethod)
        {
            if (_oMethod == null)
            {
                return null;
            }
            try
            {
                return _oMethod.Invoke(_oTarget, null);
            }
            catch (Exception l_oException)
            {
                report(l_oException);
                return null;
            }
        }

        internal static void callMessage(Object _oTarget, string _sName)
        {
            call(_oTarget, message(_oTarget.GetType(), _sName));
        }

        // Lifecycle

        static void awake(MonoBehaviour _oBehaviour)
        {
            if (!_oBehaviour.m_bAwoken && !_oBehaviour.m_bDestroyed)
            {
                _oBehaviour.m_bAwoken = true;
                call(_oBehaviour, messages(_oBehaviour.GetType()).Awake);
            }
        }

        static void enable(MonoBehaviour _oBehaviour)
        {
            if (!_oBehaviour.m_bOnEnableCalled && _oBehaviour.isActiveAndEnabled)
            {
                _oBehaviour.m_bOnEnableCalled = true;
                call(_oBehaviour, messages(_oBehaviour.GetType()).OnEnable);
            }
        }

        static void disable(MonoBehaviour _oBehaviour)
        {
            if (_oBehaviour.m_bOnEnableCalled)
            {
                _oBehaviour.m_bOnEnableCalled = false;
                call(_oBehaviour, messages(_oBehaviour.GetType()).OnDisable);
            }
        }

        internal static void componentAdded(Component _oComponent)
        {
            if (_oComponent is MonoBehaviour l_oBehaviour)
            {
                ms_aoBehaviours.Add(l_oBehaviour);
                ms_bBehavioursSorted = false;
                if (ms_iSuppressLifecycle == 0 && l_oBehaviour.m_oGameObject.activeInHierarchy)
                {
                    awake(l_oBehaviour);
                    enable(l_oBehaviour);
                }
            }
        }

        static void collectActiveSubtree(GameObject _oGameObject, List<GameObject> _aoResults)
        {
            _aoResults.Add(_oGameObject);
            foreach (Transform l_oChild in _oGameObject.m_oTransform.m_aoChildren)
            {
                if (l_oChild.m_oGameObject.m_bActiveSelf)
                {
                    collectActiveSubtree(l_oChild.m_oGameObject, _aoResults);
                }
            }
        }

        internal static void hierarchyActivationChanged(GameObject _oGameObject, bool _bActive)
        {
            if (ms_iSuppressLifecycle > 0)
            {
                return;
            }
            List<GameObject> l_aoSubtree = new List<GameObject>();
            collectActiveSubtree(_oGameObject, l_aoSubtree);
            foreach (GameObject l_oGameObject in l_aoSubtree)
            {
                foreach (MonoBehaviour l_oBehaviour in l_oGameObject.m_aoComponents.OfType<MonoBehaviour>().ToArray())
                {
                    if (l_oGameObject.activeInHierarchy != _bActive)
                    {
                        break;
                    }
                    if (_bActive)
                    {
                        awake(l_oBehaviour);
                        enable(l_oBehaviour);
                    }
                    else
                    {
                        disable(l_oBehaviour);
                        stopCoroutines(l_oBehaviour);
                    }
                }
            }
        }

        internal static void parentChanged(GameObject _oGameObject, bool _bWasActive)
        {
            if (_oGameObject.activeInHierarchy != _bWasActive)
            {
                hierarchyActivationChanged(_oGameObject, !_bWasActive);
            }
            if (ms_iSuppressLifecycle == 0)
            {
                foreach (MonoBehaviour l_oBehaviour in _oGameObject.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    call(l_oBehaviour, messages(l_oBehaviour.GetType()).OnTransformParentChanged);
                }
            }
        }

        internal static void behaviourEnabledChanged(Behaviour _oBehaviour, bool _bEnabled)
        {
            if (_oBehaviour is MonoBehaviour l_oBehaviour && ms_iSuppressLifecycle == 0)
            {
                if (_bEnabled)
                {
                    awake(l_oBehaviour);
                    enable(l_oBehaviour);
                }
                else
                {
                    disable(l_oBehaviour);
                }
            }
        }

        internal static void activateClone(GameObject _oRoot)
        {
            if (_oRoot.activeInHierarchy)
            {
                hierarchyActivationChanged(_oRoot, true);
            }
        }

        // Objects created by a Start also start before this frame's Update, as in Unity.
        static void runStarts()
        {
            for (bool l_bStarted = true; l_bStarted;)
            {
                l_bStarted = false;
                foreach (MonoBehaviour l_oBehaviour in ms_aoBehaviours.ToArray())
                {
                    if (!l_oBehaviour.m_bStarted && l_oBehaviour.m_bAwoken && l_oBehaviour.isActiveAndEnabled)
                    {
                        l_oBehaviour.m_bStarted = l_bStarted = true;
                        if (call(l_oBehaviour, messages(l_oBehaviour.GetType()).Start) is IEnumerator l_oRoutine)
                        {
                            l_oBehaviour.StartCoroutine(l_oRoutine);
                        }
                    }
                }
            }
        }

        static void callOnAll(Func<Messages, MethodInfo> _oSelector)
        {
            if (!ms_bBehavioursSorted)
            {
                ms_aoBehaviours = ms_aoBehaviours.OrderBy(b => messages(b.GetType()).m_iOrder).ToList();
                ms_bBehavioursSorted = true;
            }
            foreach (MonoBehaviour l_oBehaviour in ms_aoBehaviours.ToArray())
            {
                if (l_oBehaviour.m_bStarted && l_oBehaviour.isActiveAndEnabled)
                {
                    MethodInfo l_oMethod = _oSelector(messages(l_oBehaviour.GetType()));
                    if (l_oMethod != null)
                    {
                        call(l_oBehaviour, l_oMethod);
                    }
                }
            }
        }

        static void runCoroutines(Coroutine.ePhase _ePhase)
        {
            foreach (Coroutine l_oCoroutine in ms_aoCoroutines.ToArray())
            {
                if (l_oCoroutine.m_oOwner == null || !l_oCoroutine.m_oOwner.gameObject.activeInHierarchy)
                {
                    l_oCoroutine.m_bDone = true;
                }
                l_oCoroutine.step(_ePhase, false);
            }
            ms_aoCoroutines.RemoveAll(c => c.m_bDone);
        }

        internal static void stopCoroutines(MonoBehaviour _oOwner)
        {
            foreach (Coroutine l_oCoroutine in ms_aoCoroutines)
            {
                if (l_oCoroutine.m_oOwner == _oOwner)
                {
                    l_oCoroutine.m_bDone = true;
                }
            }
        }

        // Destruction

        static void endOfFrame()
        {
            foreach ((Object, float) l_oDelayed in ms_aoDelayedDestroy.ToArray())
            {
                if (l_oDelayed.Item2 <= Time.time + 1e-6f)
                {
                    ms_aoDelayedDestroy.Remove(l_oDelayed);
                    Object.Destroy(l_oDelayed.Item1);
                }
            }
            while (ms_aoPendingDestroy.Count > 0)
            {
                Object[] l_aoPending = ms_aoPendingDestroy.ToArray();
                ms_aoPendingDestroy.Clear();
                foreach (Object l_oObject in l_aoPending)
                {
                    destroyNow(l_oObject);
                }
            }
        }

        internal static void destroyNow(Object _oObject)
        {
            if (ReferenceEquals(_oObject, null) || _oObject.m_bDestroyed || _oObject.m_bDestroying)
            {
                return;
            }
            if (_oObject is GameObject l_oGameObject)
            {
                if (l_oGameObject.m_oTransform.m_oParent != null)
                {
                    l_oGameObject.m_oTransform.m_oParent.m_aoChildren.Remove(l_oGameObject.m_oTransform);
                }
                destroyTree(l_oGameObject);
            }
            else if (_oObject is Transform)
            {
                // Unity refuses this case too, though with its own error text.
                Debug.LogError("Destroy: a Transform goes only with its GameObject");
            }
            else if (_oObject is Component l_oComponent)
            {
                destroyComponent(l_oComponent);
                l_oComponent.m_oGameObject.m_aoComponents.Remove(l_oComponent);
            }
            else
            {
                _oObject.m_bDestroyed = true;
                ms_aoAssets.Remove(_oObject);
                if (_oObject is ScriptableObject)
                {
                    callMessage(_oObject, "OnDisable");
                    callMessage(_oObject, "OnDestroy");
                }
            }
        }

        static void destroyComponent(Component _oComponent)
        {
            if (_oComponent.m_bDestroyed || _oComponent.m_bDestroying)
            {
                return;
            }
            _oComponent.m_bDestroying = true;
            if (_oComponent is MonoBehaviour l_oBehaviour)
            {
                disable(l_oBehaviour);
                stopCoroutines(l_oBehaviour);
                if (l_oBehaviour.m_bAwoken)
                {
                    call(l_oBehaviour, messages(l_oBehaviour.GetType()).OnDestroy);
                }
                ms_aoBehaviours.Remove(l_oBehaviour);
            }
            _oComponent.m_bDestroyed = true;
        }

        static void destroyTree(GameObject _oGameObject)
        {
            if (_oGameObject.m_bDestroying)
            {
                return;
            }
            _oGameObject.m_bDestroying = true;
            foreach (Transform l_oChild in _oGameObject.m_oTransform.m_aoChildren.ToArray())
            {
                destroyTree(l_oChild.m_oGameObject);
            }
            foreach (Component l_oComponent in _oGameObject.m_aoComponents.ToArray())
            {
                if (!(l_oComponent is Transform))
                {
                    destroyComponent(l_oComponent);
                }
            }
            _oGameObject.m_oTransform.m_bDestroyed = true;
            _oGameObject.m_bDestroyed = true;
            ms_aoGameObjects.Remove(_oGameObject);
        }

        internal static List<Transform> rootTransforms()
        {
            return ms_aoGameObjects.Where(g => !g.m_bDestroyed && g.m_oTransform.m_oParent == null).Select(g => g.m_oTransform).ToList();
        }

        internal static void destroySceneObjects()
        {
            foreach (Transform l_oRoot in rootTransforms())
            {
                if (!l_oRoot.m_oGameObject.m_bDontDestroy)
                {
                    destroyNow(l_oRoot.m_oGameObject);
                }
            }
        }

        internal static void quit()
        {
            foreach (MonoBehaviour l_oBehaviour in ms_aoBehaviours.ToArray())
            {
                call(l_oBehaviour, messages(l_oBehaviour.GetType()).OnApplicationQuit);
            }
        }
    }
}
