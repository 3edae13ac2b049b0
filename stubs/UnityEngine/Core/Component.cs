// Stand-in for UnityEngine.Component: something attached to a GameObject; forwards lookups to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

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

        public string tag
        {
            get { return m_oGameObject.tag; }
            set { m_oGameObject.tag = value; }
        }

        public bool CompareTag(string _sTag) => m_oGameObject.CompareTag(_sTag);
        public Component GetComponent(Type _oType) => m_oGameObject.GetComponent(_oType);
        public T GetComponent<T>() => m_oGameObject.GetComponent<T>();
        public Component GetComponent(string _sType) => m_oGameObject.GetComponent(_sType);
        public bool TryGetComponent<T>(out T _oComponent) => m_oGameObject.TryGetComponent(out _oComponent);
        public bool TryGetComponent(Type _oType, out Component _oComponent) => m_oGameObject.TryGetComponent(_oType, out _oComponent);
        public Component[] GetComponents(Type _oType) => m_oGameObject.GetComponents(_oType);
        public T[] GetComponents<T>() => m_oGameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> _aoResults) => m_oGameObject.GetComponents(_aoResults);
        public Component GetComponentInChildren(Type _oType) => m_oGameObject.GetComponentInChildren(_oType);
        public Component GetComponentInChildren(Type _oType, bool includeInactive) => m_oGameObject.GetComponentInChildren(_oType, includeInactive);
        public T GetComponentInChildren<T>() => m_oGameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_oGameObject.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type _oType, bool includeInactive = false) => m_oGameObject.GetComponentsInChildren(_oType, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_oGameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_oGameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> _aoResults) => m_oGameObject.GetComponentsInChildren(_aoResults);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> _aoResults) => m_oGameObject.GetComponentsInChildren(includeInactive, _aoResults);
        public Component GetComponentInParent(Type _oType) => m_oGameObject.GetComponentInParent(_oType);
        public Component GetComponentInParent(Type _oType, bool includeInactive) => m_oGameObject.GetComponentInParent(_oType, includeInactive);
        public T GetComponentInParent<T>() => m_oGameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_oGameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type _oType, bool includeInactive = false) => m_oGameObject.GetComponentsInParent(_oType, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_oGameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string _sMethod, object _oValue = null, SendMessageOptions _eOptions = SendMessageOptions.RequireReceiver) => m_oGameObject.SendMessage(_sMethod, _oValue, _eOptions);
        public void SendMessage(string _sMethod, SendMessageOptions _eOptions) => m_oGameObject.SendMessage(_sMethod, null, _eOptions);
        public void BroadcastMessage(string _sMethod, object _oValue = null, SendMessageOptions _eOptions = SendMessageOptions.RequireReceiver) => m_oGameObject.BroadcastMessage(_sMethod, _oValue, _eOptions);
    }
}
