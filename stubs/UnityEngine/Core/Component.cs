// Stand-in for UnityEngine.Component: something attached to a GameObject; forwards lookups to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_oGameObject;

        public GameObject gameObject => m_oGameObject;
        public Transform transform => m_oGameObject?.m_oTransform;

        public override string name
        {
            get { return m_oGameObject != null ? m_oGameObject.name : base.name; }
            set { if (m_oGameObject != null) m_oGameObject.name = value; else base.name = value; }
        }

        /// <summary>
        /// These lookups skip any destroyed check, so a destroyed component still forwards to its
        /// GameObject, where Unity throws MissingReferenceException.
        /// </summary>
        public bool CompareTag(string _sTag) => m_oGameObject.CompareTag(_sTag);
        public T GetComponent<T>() => m_oGameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T _oComponent) => m_oGameObject.TryGetComponent(out _oComponent);
        public T[] GetComponents<T>() => m_oGameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> _aoResults) => m_oGameObject.GetComponents(_aoResults);
        public T GetComponentInChildren<T>() => m_oGameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_oGameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_oGameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_oGameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_oGameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_oGameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_oGameObject.GetComponentsInParent<T>(includeInactive);
    }
}
