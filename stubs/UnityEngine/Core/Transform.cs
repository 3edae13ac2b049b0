// Stand-in for UnityEngine.Transform: position/rotation/scale in a parent-child hierarchy (RectTransform derives from it).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_oParent;
        internal List<Transform> m_aoChildren = new List<Transform>();
        Vector3 m_vLocalPosition = Vector3.zero;
        Quaternion m_qLocalRotation = Quaternion.identity;
        Vector3 m_vLocalScale = Vector3.one;

        protected Transform()
        {
        }

        public bool hasChanged { get; set; }

        public virtual Vector3 localPosition
        {
            get { return m_vLocalPosition; }
            set { m_vLocalPosition = value; hasChanged = true; }
        }

        public virtual Quaternion localRotation
        {
            get { return m_qLocalRotation; }
            set { m_qLocalRotation = value; hasChanged = true; }
        }

        public virtual Vector3 localScale
        {
            get { return m_vLocalScale; }
            set { m_vLocalScale = value; hasChanged = true; }
        }

        public Vector3 position
        {
            get { return m_oParent == null ? localPosition : m_oParent.TransformPoint(localPosition); }
            set { localPosition = m_oParent == null ? value : m_oParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_oParent == null ? localRotation : m_oParent.rotation * localRotation; }
            set { localRotation = m_oParent == null ? value : Quaternion.Inverse(m_oParent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// lossyScale here multiplies the scales axis by axis and ignores rotation. A child turned
        /// 90 degrees under a parent scaled (2, 1, 1) gets (2, 1, 1) in this stub, but (1, 2, 1) in
        /// Unity, which takes rotation into account.
        /// </summary>
        public Vector3 lossyScale => m_oParent == null ? localScale : Vector3.Scale(m_oParent.lossyScale, localScale);

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public void SetPositionAndRotation(Vector3 _vPosition, Quaternion _qRotation)
        {
            position = _vPosition;
            rotation = _qRotation;
        }

        public void SetLocalPositionAndRotation(Vector3 _vPosition, Quaternion _qRotation)
        {
            localPosition = _vPosition;
            localRotation = _qRotation;
        }

        static Vector3 divide(Vector3 _vA, Vector3 _vB)
        {
            return new Vector3(_vB.x == 0f ? 0f : _vA.x / _vB.x, _vB.y == 0f ? 0f : _vA.y / _vB.y, _vB.z == 0f ? 0f : _vA.z / _vB.z);
        }

        public Vector3 TransformPoint(Vector3 _vPoint)
        {
            Vector3 l_vInParent = localPosition + localRotation * Vector3.Scale(localScale, _vPoint);
            return m_oParent == null ? l_vInParent : m_oParent.TransformPoint(l_vInParent);
        }

        public Vector3 InverseTransformPoint(Vector3 _vPoint)
        {
            Vector3 l_vInParent = m_oParent == null ? _vPoint : m_oParent.InverseTransformPoint(_vPoint);
            return divide(Quaternion.Inverse(localRotation) * (l_vInParent - localPosition), localScale);
        }

        public void LookAt(Vector3 _vWorldPosition, Vector3 _vWorldUp)
        {
            Vector3 l_vDirection = _vWorldPosition - position;
            if (l_vDirection.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(l_vDirection, _vWorldUp);
            }
        }

        public void LookAt(Vector3 _vWorldPosition) => LookAt(_vWorldPosition, Vector3.up);
        public void LookAt(Transform _oTarget, Vector3 _vWorldUp) => LookAt(_oTarget.position, _vWorldUp);

        // Hierarchy

        public Transform parent
        {
            get { return m_oParent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform l_oCurrent = this;
                while (l_oCurrent.m_oParent != null)
                {
                    l_oCurrent = l_oCurrent.m_oParent;
                }
                return l_oCurrent;
            }
        }

        public int childCount => m_aoChildren.Count;

        public void SetParent(Transform _oParent)
        {
            SetParent(_oParent, true);
        }

        public void SetParent(Transform _oParent, bool _bWorldPositionStays)
        {
            if (_oParent == m_oParent || m_bDestroyed)
            {
                return;
            }
            if (_oParent != null && _oParent.IsChildOf(this))
            {
                Debug.LogError("Cannot make " + name + " a child of its own descendant " + _oParent.name);
                return;
            }
            bool l_bWasActive = m_oGameObject.activeInHierarchy;
            Vector3 l_vPosition = position;
            Quaternion l_qRotation = rotation;
            Vector3 l_vScale = lossyScale;
            attach(_oParent, -1);
            if (_bWorldPositionStays)
            {
                position = l_vPosition;
                rotation = l_qRotation;
                localScale = m_oParent == null ? l_vScale : divide(l_vScale, m_oParent.lossyScale);
            }
            if (_oParent != null)
            {
                m_oGameObject.m_bDontDestroy = false;
            }
            EngineLoop.parentChanged(m_oGameObject, l_bWasActive);
        }

        internal void attach(Transform _oParent, int _iIndex)
        {
            if (m_oParent != null)
            {
                m_oParent.m_aoChildren.Remove(this);
            }
            m_oParent = _oParent;
            if (_oParent != null)
            {
                if (_iIndex < 0 || _iIndex > _oParent.m_aoChildren.Count)
                {
                    _oParent.m_aoChildren.Add(this);
                }
                else
                {
                    _oParent.m_aoChildren.Insert(_iIndex, this);
                }
            }
            hasChanged = true;
        }

        public Transform GetChild(int _iIndex)
        {
            if (_iIndex < 0 || _iIndex >= m_aoChildren.Count)
            {
                throw new UnityException("GetChild: no child " + _iIndex + " under " + name);
            }
            return m_aoChildren[_iIndex];
        }

        public Transform Find(string _sPath)
        {
            Transform l_oCurrent = this;
            foreach (string l_sPart in _sPath.Split('/'))
            {
                if (l_sPart.Length == 0)
                {
                    continue;
                }
                Transform l_oNext = null;
                foreach (Transform l_oChild in l_oCurrent.m_aoChildren)
                {
                    if (l_oChild.name == l_sPart)
                    {
                        l_oNext = l_oChild;
                        break;
                    }
                }
                if (l_oNext == null)
                {
                    return null;
                }
                l_oCurrent = l_oNext;
            }
            return l_oCurrent;
        }

        public bool IsChildOf(Transform _oParent)
        {
            for (Transform l_oCurrent = this; l_oCurrent != null; l_oCurrent = l_oCurrent.m_oParent)
            {
                if (l_oCurrent == _oParent)
                {
                    return true;
                }
            }
            return false;
        }

        List<Transform> siblings => m_oParent != null ? m_oParent.m_aoChildren : EngineLoop.rootTransforms();

        public int GetSiblingIndex()
        {
            return siblings.IndexOf(this);
        }

        public void SetSiblingIndex(int _iIndex)
        {
            if (m_oParent == null)
            {
                EngineLoop.ms_aoGameObjects.Remove(m_oGameObject);
                List<Transform> l_aoRoots = EngineLoop.rootTransforms();
                int l_iIndex = Math.Max(0, Math.Min(_iIndex, l_aoRoots.Count));
                EngineLoop.ms_aoGameObjects.Insert(l_iIndex < l_aoRoots.Count ? EngineLoop.ms_aoGameObjects.IndexOf(l_aoRoots[l_iIndex].m_oGameObject) : EngineLoop.ms_aoGameObjects.Count, m_oGameObject);
                return;
            }
            m_oParent.m_aoChildren.Remove(this);
            m_oParent.m_aoChildren.Insert(Math.Max(0, Math.Min(_iIndex, m_oParent.m_aoChildren.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// The loop runs over a copy of the child list, so reparenting or removing children inside
        /// a foreach still visits every child that was there at the start. Unity's enumerator walks
        /// the live children by index instead.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_aoChildren.ToArray().GetEnumerator();
        }

        internal Transform replaceWith(Type _oType)
        {
            Transform l_oNew = (Transform)Activator.CreateInstance(_oType, true);
            l_oNew.m_oGameObject = m_oGameObject;
            l_oNew.m_vLocalPosition = m_vLocalPosition;
            l_oNew.m_qLocalRotation = m_qLocalRotation;
            l_oNew.m_vLocalScale = m_vLocalScale;
            l_oNew.m_aoChildren = m_aoChildren;
            foreach (Transform l_oChild in m_aoChildren)
            {
                l_oChild.m_oParent = l_oNew;
            }
            if (m_oParent != null)
            {
                m_oParent.m_aoChildren[m_oParent.m_aoChildren.IndexOf(this)] = l_oNew;
            }
            l_oNew.m_oParent = m_oParent;
            m_aoChildren = new List<Transform>();
            m_oParent = null;
            m_oGameObject.m_aoComponents[m_oGameObject.m_aoComponents.IndexOf(this)] = l_oNew;
            m_oGameObject.m_oTransform = l_oNew;
            m_bDestroyed = true;
            return l_oNew;
        }

        internal void copyLocalFrom(Transform _oSource)
        {
            m_vLocalPosition = _oSource.m_vLocalPosition;
            m_qLocalRotation = _oSource.m_qLocalRotation;
            m_vLocalScale = _oSource.m_vLocalScale;
        }
    }
}
