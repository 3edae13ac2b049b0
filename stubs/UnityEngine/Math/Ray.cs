// Stand-in for UnityEngine.Ray: origin and normalized direction.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_vOrigin;
        private Vector3 m_vDirection;

        public Ray(Vector3 origin, Vector3 direction) { m_vOrigin = origin; m_vDirection = direction.normalized; }

        public Vector3 origin { get => m_vOrigin; set => m_vOrigin = value; }
        public Vector3 direction { get => m_vDirection; set => m_vDirection = value.normalized; }
    }
}
