// Stand-in for UnityEngine.Quaternion: rotations (Unity's Z-X-Y Euler order), computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        private const float EPSILON = 1e-6f;
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public Vector3 eulerAngles
        {
            get
            {
                float l_fSinX = 2f * (w * x - y * z);
                float l_fX, l_fY, l_fZ;
                if (Math.Abs(l_fSinX) < 0.99999f)
                {
                    l_fX = (float)Math.Asin(l_fSinX);
                    l_fY = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    l_fZ = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
                }
                else
                {
                    l_fX = (float)(Math.PI / 2 * Math.Sign(l_fSinX));
                    l_fY = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                    l_fZ = 0f;
                }
                return new Vector3(wrap(l_fX * Mathf.Rad2Deg), wrap(l_fY * Mathf.Rad2Deg), wrap(l_fZ * Mathf.Rad2Deg));
            }
            set { this = Euler(value); }
        }

        private static float wrap(float _fAngle)
        {
            _fAngle %= 360f;
            if (_fAngle < 0f) _fAngle += 360f;
            return _fAngle >= 360f ? 0f : _fAngle;
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float l_fMag = (float)Math.Sqrt(Dot(q, q));
            return l_fMag < Mathf.Epsilon ? identity : new Quaternion(q.x / l_fMag, q.y / l_fMag, q.z / l_fMag, q.w / l_fMag);
        }

        public static Quaternion Euler(float x, float y, float z)
            => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized;
            if (axis.sqrMagnitude == 0f) return identity;
            double l_dHalf = angle * Mathf.Deg2Rad * 0.5;
            float l_fSin = (float)Math.Sin(l_dHalf);
            return new Quaternion(axis.x * l_fSin, axis.y * l_fSin, axis.z * l_fSin, (float)Math.Cos(l_dHalf));
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 l_vZ = forward.normalized;
            // A zero forward quietly gives identity in this stub; Unity also returns identity but
            // logs that the look rotation viewing vector is zero.
            if (l_vZ.sqrMagnitude == 0f) return identity;
            Vector3 l_vX = Vector3.Cross(upwards, l_vZ).normalized;
            if (l_vX.sqrMagnitude == 0f) return FromToRotation(Vector3.forward, l_vZ);
            Vector3 l_vY = Vector3.Cross(l_vZ, l_vX);
            return fromBasis(l_vX, l_vY, l_vZ);
        }

        private static Quaternion fromBasis(Vector3 _vX, Vector3 _vY, Vector3 _vZ)
        {
            float m00 = _vX.x, m01 = _vY.x, m02 = _vZ.x;
            float m10 = _vX.y, m11 = _vY.y, m12 = _vZ.y;
            float m20 = _vX.z, m21 = _vY.z, m22 = _vZ.z;
            float l_fTrace = m00 + m11 + m22;
            Quaternion l_q;
            if (l_fTrace > 0f)
            {
                float s = (float)Math.Sqrt(l_fTrace + 1f) * 2f;
                l_q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                l_q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                l_q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                l_q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(l_q);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 l_vFrom = fromDirection.normalized, l_vTo = toDirection.normalized;
            float l_fDot = Vector3.Dot(l_vFrom, l_vTo);
            if (l_fDot < -0.999999f)
            {
                Vector3 l_vAxis = Vector3.Cross(Vector3.right, l_vFrom);
                if (l_vAxis.sqrMagnitude < 1e-6f) l_vAxis = Vector3.Cross(Vector3.up, l_vFrom);
                return AngleAxis(180f, l_vAxis);
            }
            Vector3 l_vCross = Vector3.Cross(l_vFrom, l_vTo);
            return Normalize(new Quaternion(l_vCross.x, l_vCross.y, l_vCross.z, 1f + l_fDot));
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float l_fSqr = Dot(rotation, rotation);
            if (l_fSqr < Mathf.Epsilon) return identity;
            return new Quaternion(-rotation.x / l_fSqr, -rotation.y / l_fSqr, -rotation.z / l_fSqr, rotation.w / l_fSqr);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
            => new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
            float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
            float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
            float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs) => Dot(lhs, rhs) > 1f - EPSILON;
        public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

        public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override bool Equals(object other) => other is Quaternion l_q && Equals(l_q);
        public override int GetHashCode() => unchecked(((x.GetHashCode() * 31 + y.GetHashCode()) * 31 + z.GetHashCode()) * 31 + w.GetHashCode());
        /// <summary>
        /// Prints every component at full precision; Unity rounds each one to a fixed number of
        /// decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x}, {y}, {z}, {w})");
    }
}
