// Stand-in for UnityEngine.Vector4: 4D vector.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float sqrMagnitude => x * x + y * y + z * z + w * w;

        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static bool operator ==(Vector4 a, Vector4 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
        public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0f, 0f);

        public bool Equals(Vector4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override bool Equals(object other) => other is Vector4 l_v && Equals(l_v);
        public override int GetHashCode() => unchecked(((x.GetHashCode() * 31 + y.GetHashCode()) * 31 + z.GetHashCode()) * 31 + w.GetHashCode());
        /// <summary>
        /// Each component prints at full invariant precision, while Unity's Vector4.ToString rounds
        /// to a fixed number of decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x}, {y}, {z}, {w})");
    }
}
