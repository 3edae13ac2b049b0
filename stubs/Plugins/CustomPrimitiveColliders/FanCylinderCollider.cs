// Stand-in for CustomPrimitiveColliders.FanCylinderCollider (Custom Primitive Colliders): builds a fan-shaped cylinder mesh (opening along +z) for the MeshCollider.
using System.Collections.Generic;
using UnityEngine;

namespace CustomPrimitiveColliders
{
    public class FanCylinderCollider : MonoBehaviour
    {
        public float m_fRadius = 1f;
        public float m_fHeight = 1f;
        public float m_fAngle = 90f;
        public int m_iSegments = 16;

        public void ReCreate(float _fRadius, float _fHeight, float _fAngle, int _iSegments)
        {
            m_fRadius = _fRadius;
            m_fHeight = _fHeight;
            m_fAngle = _fAngle;
            m_iSegments = Mathf.Max(1, _iSegments);
            MeshCollider l_oCollider = GetComponent<MeshCollider>();
            if (l_oCollider == null)
                l_oCollider = gameObject.AddComponent<MeshCollider>();

            float l_fHalf = m_fHeight * 0.5f;
            List<Vector3> l_avVertices = new List<Vector3> { new Vector3(0f, -l_fHalf, 0f), new Vector3(0f, l_fHalf, 0f) };
            float l_fStart = -m_fAngle * 0.5f;
            for (int i = 0; i <= m_iSegments; i++)
            {
                float l_fRad = (l_fStart + m_fAngle * i / m_iSegments) * Mathf.Deg2Rad;
                float l_fX = Mathf.Sin(l_fRad) * m_fRadius;
                float l_fZ = Mathf.Cos(l_fRad) * m_fRadius;
                l_avVertices.Add(new Vector3(l_fX, -l_fHalf, l_fZ));
                l_avVertices.Add(new Vector3(l_fX, l_fHalf, l_fZ));
            }

            List<int> l_aiTriangles = new List<int>();
            for (int i = 0; i < m_iSegments; i++)
            {
                int l_iBottom = 2 + i * 2, l_iTop = l_iBottom + 1, l_iNextBottom = l_iBottom + 2, l_iNextTop = l_iBottom + 3;
                l_aiTriangles.AddRange(new[] { 0, l_iNextBottom, l_iBottom });
                l_aiTriangles.AddRange(new[] { 1, l_iTop, l_iNextTop });
                l_aiTriangles.AddRange(new[] { l_iBottom, l_iNextBottom, l_iTop, l_iTop, l_iNextBottom, l_iNextTop });
            }
            int l_iLastBottom = 2 + m_iSegments * 2;
            l_aiTriangles.AddRange(new[] { 0, 2, 1, 1, 2, 3 });
            l_aiTriangles.AddRange(new[] { 0, 1, l_iLastBottom, 1, l_iLastBottom + 1, l_iLastBottom });

            Mesh l_oMesh = new Mesh();
            l_oMesh.name = "FanCylinder";
            l_oMesh.vertices = l_avVertices.ToArray();
            l_oMesh.triangles = l_aiTriangles.ToArray();
            l_oMesh.RecalculateBounds();
            l_oCollider.sharedMesh = l_oMesh;
        }
    }
}
