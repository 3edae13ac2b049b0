// Stand-in for UnityEngine.GameObject: a named, tagged node owning components and a Transform; active state drives the lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_aoComponents = new List<Component>();
        internal Transform m_oTransform;
        internal bool m_bActiveSelf = true;
        internal bool m_bDontDestroy;
        internal int m_iSceneHandle = SceneManager.activeHandle;
        string m_sTag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string _sName) : this(_sName, true)
        {
        }

        internal GameObject(string _sName, bool _bWithTransform, Type _oTransformType = null)
        {
            name = _sName;
            EngineLoop.ms_aoGameObjects.Add(this);
            if (_bWithTransform)
            {
                m_oTransform = (Transform)Activator.CreateInstance(_oTransformType ?? typeof(Transform), true);
                m_oTransform.m_oGameObject = this;
                m_aoComponents.Add(m_oTransform);
            }
        }

        public GameObject gameObject => this;
        public Transform transform => m_oTransform;
        public bool activeSelf => m_bActiveSelf;
        public bool activeInHierarchy => m_bActiveSelf && (m_oTransform.m_oParent == null || m_oTransform.m_oParent.m_oGameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        /// <summary>
        /// Any int is stored as the layer, whereas Unity accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_sTag; }
            // Any string is accepted here, and null or empty becomes "Untagged", whereas Unity
            // throws a UnityException for a tag that is not defined in the Tag Manager.
            set { m_sTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public Scene scene
        {
            get
            {
                GameObject l_oRoot = m_bDestroyed ? null : transform.root.gameObject;
                if (l_oRoot == null)
                {
                    return default(Scene);
                }
                return l_oRoot.m_bDontDestroy ? SceneManager.ms_oDontDestroyScene : SceneManager.ms_aoScenes.FirstOrDefault(s => s.m_iHandle == l_oRoot.m_iSceneHandle);
            }
        }

        public bool CompareTag(string _sTag)
        {
            // This is a plain string comparison, whereas Unity reports an error when the tag is
            // not defined.
            return m_sTag == _sTag;
        }

        public void SetActive(bool value)
        {
            // A destroyed object returns quietly here, whereas in Unity calling this on a
            // destroyed GameObject throws a MissingReferenceException.
            if (m_bActiveSelf == value || m_bDestroyed)
            {
                return;
            }
            bool l_bWas = activeInHierarchy;
            m_bActiveSelf = value;
            bool l_bNow = activeInHierarchy;
            if (l_bWas != l_bNow)
            {
                EngineLoop.hierarchyActivationChanged(this, l_bNow);
            }
        }

        // Components

        public Component AddComponent(Type _oType)
        {
            // This returns null for a destroyed object, whereas Unity throws a
            // MissingReferenceException.
            if (m_bDestroyed)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(_oType))
            {
                if (_oType.IsInstanceOfType(m_oTransform))
                {
                    return null;
                }
                return m_oTransform.replaceWith(_oType);
            }
            foreach (RequireComponent l_oRequire in _oType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(l_oRequire.m_oType) == null && !l_oRequire.m_oType.IsAbstract)
                {
                    AddComponent(l_oRequire.m_oType);
                }
            }
            Component l_oComponent = (Component)Activator.CreateInstance(_oType, true);
            Cloner.fillSerializedDefaults(l_oComponent);
            l_oComponent.m_oGameObject = this;
            m_aoComponents.Add(l_oComponent);
            EngineLoop.componentAdded(l_oComponent);
            return l_oComponent;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type _oType)
        {
            foreach (Component l_oComponent in m_aoComponents)
            {
                if (!l_oComponent.m_bDestroyed && _oType.IsInstanceOfType(l_oComponent))
                {
                    return l_oComponent;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public bool TryGetComponent<T>(out T _oComponent)
        {
            _oComponent = GetComponent<T>();
            return _oComponent != null;
        }

        public Component[] GetComponents(Type _oType)
        {
            return m_aoComponents.Where(c => !c.m_bDestroyed && _oType.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return m_aoComponents.Where(c => !c.m_bDestroyed && c is T).Cast<T>().ToArray();
        }

        public void GetComponents<T>(List<T> _aoResults)
        {
            _aoResults.Clear();
            _aoResults.AddRange(GetComponents<T>());
        }

        internal void collectInChildren(Type _oType, bool includeInactive, List<Component> _aoResults, bool _bFirstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component l_oComponent in m_aoComponents)
            {
                if (!l_oComponent.m_bDestroyed && _oType.IsInstanceOfType(l_oComponent))
                {
                    _aoResults.Add(l_oComponent);
                    if (_bFirstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform l_oChild in m_oTransform.m_aoChildren)
            {
                l_oChild.m_oGameObject.collectInChildren(_oType, includeInactive, _aoResults, _bFirstOnly);
                if (_bFirstOnly && _aoResults.Count > 0)
                {
                    return;
                }
            }
        }

        public Component GetComponentInChildren(Type _oType, bool includeInactive)
        {
            List<Component> l_aoResults = new List<Component>();
            collectInChildren(_oType, includeInactive, l_aoResults, true);
            return l_aoResults.FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public Component[] GetComponentsInChildren(Type _oType, bool includeInactive = false)
        {
            List<Component> l_aoResults = new List<Component>();
            collectInChildren(_oType, includeInactive, l_aoResults, false);
            return l_aoResults.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public Component GetComponentInParent(Type _oType, bool includeInactive)
        {
            for (Transform l_oCurrent = m_oTransform; l_oCurrent != null; l_oCurrent = l_oCurrent.m_oParent)
            {
                GameObject l_oGameObject = l_oCurrent.m_oGameObject;
                if (includeInactive || l_oGameObject.activeInHierarchy)
                {
                    Component l_oFound = l_oGameObject.GetComponent(_oType);
                    if (l_oFound != null)
                    {
                        return l_oFound;
                    }
                }
            }
            return null;
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public Component[] GetComponentsInParent(Type _oType, bool includeInactive = false)
        {
            List<Component> l_aoResults = new List<Component>();
            for (Transform l_oCurrent = m_oTransform; l_oCurrent != null; l_oCurrent = l_oCurrent.m_oParent)
            {
                if (includeInactive || l_oCurrent.m_oGameObject.activeInHierarchy)
                {
                    l_aoResults.AddRange(l_oCurrent.m_oGameObject.GetComponents(_oType));
                }
            }
            return l_aoResults.ToArray();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        // Search

        public static GameObject Find(string _sName)
        {
            if (string.IsNullOrEmpty(_sName))
            {
                return null;
            }
            string[] l_asPath = _sName.Split('/');
            bool l_bRooted = _sName.StartsWith("/");
            foreach (GameObject l_oGameObject in EngineLoop.ms_aoGameObjects)
            {
                if (l_oGameObject.m_bDestroyed || !l_oGameObject.activeInHierarchy || l_oGameObject.name != l_asPath[l_asPath.Length - 1])
                {
                    continue;
                }
                Transform l_oCurrent = l_oGameObject.transform;
                bool l_bMatch = true;
                for (int i = l_asPath.Length - 2; i >= 0 && l_bMatch; i--)
                {
                    if (i == 0 && l_bRooted)
                    {
                        l_bMatch = l_oCurrent.m_oParent == null;
                        break;
                    }
                    l_oCurrent = l_oCurrent.m_oParent;
                    l_bMatch = l_oCurrent != null && l_oCurrent.name == l_asPath[i];
                }
                if (l_bMatch)
                {
                    return l_oGameObject;
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string _sTag)
        {
            // An undefined tag simply matches nothing here, whereas Unity throws a UnityException
            // for a tag that is not defined.
            return EngineLoop.ms_aoGameObjects.Where(g => !g.m_bDestroyed && g.activeInHierarchy && g.m_sTag == _sTag).ToArray();
        }
    }
}
