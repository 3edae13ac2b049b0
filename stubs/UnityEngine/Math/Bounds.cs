// Stand-in for UnityEngine.Bounds: axis-aligned box (center, extents).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        [SerializeField] private Vector3 m_vCenter;
        [SerializeField] private Vector3 m_vExtents;

        public Bounds(Vector3 center, Vector3 size) { m_vCenter = center; m_vExtents = size * 0.5f; }

        public Vector3 center { get => m_vCenter; set => m_vCenter = value; }
        public Vector3 size { get => m_vExtents * 2f; set => m_vExtents = value * 0.5f; }
        public Vector3 extents { get => m_vExtents; set => m_vExtents = value; }
        public Vector3 min { get => m_vCenter - m_vExtents; set => SetMinMax(value, max); }
        public Vector3 max { get => m_vCenter + m_vExtents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max) { m_vExtents = (max - min) * 0.5f; m_vCenter = min + m_vExtents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Min(Vector3.Max(point, min), max);

        public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds other) => m_vCenter.Equals(other.m_vCenter) && m_vExtents.Equals(other.m_vExtents);
        public override bool Equals(object other) => other is Bounds l_o && Equals(l_o);
        public override int GetHashCode() => unchecked(m_vCenter.GetHashCode() * 31 + m_vExtents.GetHashCode());
        /// <summary>
        /// Prints the bare vectors as (center, extents); Unity labels them as Center and Extents.
        /// </summary>
        public override string ToString() => "(" + m_vCenter + ", " + m_vExtents + ")";
    }
}
