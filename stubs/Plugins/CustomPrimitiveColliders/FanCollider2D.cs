// Stand-in for CustomPrimitiveColliders.FanCollider2D (Custom Primitive Colliders): fills the PolygonCollider2D with a fan opening upwards.
using UnityEngine;

namespace CustomPrimitiveColliders
{
    public class FanCollider2D : MonoBehaviour
    {
        public float m_fRadius = 1f;
        public float m_fAngle = 90f;
        public int m_iSegments = 16;

        public void ReCreate(float _fRadius, float _fAngle, int _iSegments)
        {
            m_fRadius = _fRadius;
            m_fAngle = _fAngle;
            m_iSegments = Mathf.Max(1, _iSegments);
            PolygonCollider2D l_oPolygon = GetComponent<PolygonCollider2D>();
            if (l_oPolygon == null)
                l_oPolygon = gameObject.AddComponent<PolygonCollider2D>();
            Vector2[] l_avPoints = new Vector2[m_iSegments + 2];
            l_avPoints[0] = Vector2.zero;
            float l_fStart = 90f - m_fAngle * 0.5f;
            for (int i = 0; i <= m_iSegments; i++)
            {
                float l_fRad = (l_fStart + m_fAngle * i / m_iSegments) * Mathf.Deg2Rad;
                l_avPoints[i + 1] = new Vector2(Mathf.Cos(l_fRad), Mathf.Sin(l_fRad)) * m_fRadius;
            }
            l_oPolygon.SetPath(0, l_avPoints);
        }
    }
}
