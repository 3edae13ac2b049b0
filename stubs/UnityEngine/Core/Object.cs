// Stand-in for UnityEngine.Object: the base of every engine object (name, identity, destruction, cloning, search).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int ms_iNextId;
        internal int m_iInstanceId;
        internal bool m_bDestroyed;
        internal bool m_bDestroyPending;
        internal bool m_bDestroying;
        string m_sObjectName = "";

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            // Ids here count up from 1 in creation order, so every id is positive, while Unity
            // gives objects made at runtime negative ids.
            m_iInstanceId = ++ms_iNextId;
            if (this is ScriptableObject)
            {
                EngineLoop.ms_aoAssets.Add(this);
            }
        }

        public virtual string name
        {
            get { return m_sObjectName; }
            set { m_sObjectName = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return m_iInstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object _oOther)
        {
            return _oOther is Object l_oObject ? this == l_oObject : (_oOther == null && m_bDestroyed);
        }

        public override int GetHashCode()
        {
            return m_iInstanceId;
        }

        static bool isNull(Object _oObject)
        {
            return ReferenceEquals(_oObject, null) || _oObject.m_bDestroyed;
        }

        public static bool operator ==(Object _oA, Object _oB)
        {
            bool l_bANull = isNull(_oA);
            bool l_bBNull = isNull(_oB);
            if (l_bANull || l_bBNull)
            {
                return l_bANull && l_bBNull;
            }
            return ReferenceEquals(_oA, _oB);
        }

        public static bool operator !=(Object _oA, Object _oB)
        {
            return !(_oA == _oB);
        }

        public static implicit operator bool(Object _oObject)
        {
            return !isNull(_oObject);
        }

        // Instantiate

        public static Object Instantiate(Object _oOriginal)
        {
            return Cloner.clone(_oOriginal, null, false, Vector3.zero, Quaternion.identity, false);
        }

        public static Object Instantiate(Object _oOriginal, Transform _oParent)
        {
            return Cloner.clone(_oOriginal, _oParent, false, Vector3.zero, Quaternion.identity, false);
        }

        public static Object Instantiate(Object _oOriginal, Vector3 _vPosition, Quaternion _qRotation)
        {
            return Cloner.clone(_oOriginal, null, false, _vPosition, _qRotation, true);
        }

        public static Object Instantiate(Object _oOriginal, Vector3 _vPosition, Quaternion _qRotation, Transform _oParent)
        {
            return Cloner.clone(_oOriginal, _oParent, false, _vPosition, _qRotation, true);
        }

        public static T Instantiate<T>(T _oOriginal) where T : Object
        {
            return (T)Instantiate((Object)_oOriginal);
        }

        public static T Instantiate<T>(T _oOriginal, Transform _oParent) where T : Object
        {
            return (T)Instantiate((Object)_oOriginal, _oParent);
        }

        public static T Instantiate<T>(T _oOriginal, Vector3 _vPosition, Quaternion _qRotation) where T : Object
        {
            return (T)Instantiate((Object)_oOriginal, _vPosition, _qRotation);
        }

        public static T Instantiate<T>(T _oOriginal, Vector3 _vPosition, Quaternion _qRotation, Transform _oParent) where T : Object
        {
            return (T)Instantiate((Object)_oOriginal, _vPosition, _qRotation, _oParent);
        }

        // Destruction

        public static void Destroy(Object _oObject)
        {
            if (isNull(_oObject) || _oObject.m_bDestroyPending)
            {
                return;
            }
            _oObject.m_bDestroyPending = true;
            EngineLoop.ms_aoPendingDestroy.Add(_oObject);
        }

        public static void Destroy(Object _oObject, float _fDelay)
        {
            if (_fDelay <= 0f)
            {
                Destroy(_oObject);
                return;
            }
            if (!isNull(_oObject))
            {
                EngineLoop.ms_aoDelayedDestroy.Add((_oObject, Time.time + _fDelay));
            }
        }

        public static void DestroyImmediate(Object _oObject)
        {
            EngineLoop.destroyNow(_oObject);
        }

        public static void DontDestroyOnLoad(Object _oTarget)
        {
            GameObject l_oGameObject = _oTarget as GameObject ?? (_oTarget as Component)?.gameObject;
            if (l_oGameObject != null)
            {
                // A child marks its root as kept here, while Unity's DontDestroyOnLoad works only
                // on root GameObjects and components on them.
                l_oGameObject.transform.root.gameObject.m_bDontDestroy = true;
            }
        }

        // Search

        internal static IEnumerable<Object> liveObjects(Type _oType, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(_oType) || typeof(Component).IsAssignableFrom(_oType) || _oType.IsInterface || _oType == typeof(Object))
            {
                foreach (GameObject l_oGameObject in EngineLoop.ms_aoGameObjects.ToArray())
                {
                    if (l_oGameObject.m_bDestroyed || (!includeInactive && !l_oGameObject.activeInHierarchy))
                    {
                        continue;
                    }
                    if (_oType.IsInstanceOfType(l_oGameObject))
                    {
                        yield return l_oGameObject;
                    }
                    foreach (Component l_oComponent in l_oGameObject.m_aoComponents.ToArray())
                    {
                        if (!l_oComponent.m_bDestroyed && _oType.IsInstanceOfType(l_oComponent))
                        {
                            yield return l_oComponent;
                        }
                    }
                }
            }
            // Only ScriptableObjects join this list, through the constructor, so a search for
            // another asset type such as Mesh finds nothing here, while Unity returns the loaded
            // ones.
            if (!typeof(GameObject).IsAssignableFrom(_oType) && !typeof(Component).IsAssignableFrom(_oType))
            {
                foreach (Object l_oAsset in EngineLoop.ms_aoAssets.ToArray())
                {
                    if (!l_oAsset.m_bDestroyed && _oType.IsInstanceOfType(l_oAsset))
                    {
                        yield return l_oAsset;
                    }
                }
            }
        }

        public static Object FindObjectOfType(Type _oType, bool includeInactive)
        {
            return liveObjects(_oType, includeInactive).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T), false);
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)FindObjectOfType(typeof(T), includeInactive);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return liveObjects(typeof(T), false).Cast<T>().ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return liveObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T), false);
        }

        static T[] sorted<T>(IEnumerable<Object> _aoObjects, FindObjectsSortMode _eSort) where T : Object
        {
            IEnumerable<T> l_aoTyped = _aoObjects.Cast<T>();
            return (_eSort == FindObjectsSortMode.InstanceID ? l_aoTyped.OrderBy(o => o.m_iInstanceId) : l_aoTyped).ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode _eSort) where T : Object
        {
            return sorted<T>(liveObjects(typeof(T), false), _eSort);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive _eInactive, FindObjectsSortMode _eSort) where T : Object
        {
            return sorted<T>(liveObjects(typeof(T), _eInactive == FindObjectsInactive.Include), _eSort);
        }
    }
}
