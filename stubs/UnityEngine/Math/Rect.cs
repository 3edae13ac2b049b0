// Stand-in for UnityEngine.Rect: 2D rectangle (x, y, width, height).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        [SerializeField] private float m_fX, m_fY, m_fWidth, m_fHeight;

        public Rect(float x, float y, float width, float height) { m_fX = x; m_fY = y; m_fWidth = width; m_fHeight = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public float x { get => m_fX; set => m_fX = value; }
        public float y { get => m_fY; set => m_fY = value; }
        public float width { get => m_fWidth; set => m_fWidth = value; }
        public float height { get => m_fHeight; set => m_fHeight = value; }
        public Vector2 position { get => new Vector2(m_fX, m_fY); set { m_fX = value.x; m_fY = value.y; } }
        public Vector2 size { get => new Vector2(m_fWidth, m_fHeight); set { m_fWidth = value.x; m_fHeight = value.y; } }
        /// <summary>
        /// With a negative width or height, xMin and yMin give the smaller edge here and xMax and
        /// yMax the larger; Unity returns x (or y) and x + width (or y + height) as they stand.
        /// </summary>
        public float xMin { get => Math.Min(m_fX, m_fX + m_fWidth); set { float l_f = xMax; m_fX = value; m_fWidth = l_f - m_fX; } }
        public float yMin { get => Math.Min(m_fY, m_fY + m_fHeight); set { float l_f = yMax; m_fY = value; m_fHeight = l_f - m_fY; } }
        public float xMax { get => Math.Max(m_fX, m_fX + m_fWidth); set => m_fWidth = value - m_fX; }
        public float yMax { get => Math.Max(m_fY, m_fY + m_fHeight); set => m_fHeight = value - m_fY; }

        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect other) => this == other;
        public override bool Equals(object other) => other is Rect l_o && Equals(l_o);
        public override int GetHashCode() => unchecked(((m_fX.GetHashCode() * 31 + m_fY.GetHashCode()) * 31 + m_fWidth.GetHashCode()) * 31 + m_fHeight.GetHashCode());
        public override string ToString() => "(" + position + ", " + size + ")";
    }
}
