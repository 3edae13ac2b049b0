// Stand-in for UnityEngine.Mesh and MeshFilter: mesh data kept as arrays, bounds and normals computed from it.
namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_avVertices = new Vector3[0];
        private int[] m_aiTriangles = new int[0];
        internal MeshFilter m_oOwner;
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            get => (Vector3[])m_avVertices.Clone();
            set { m_avVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public int[] triangles
        {
            get => (int[])m_aiTriangles.Clone();
            // Indices are not checked against the vertex count, whereas Unity rejects triangles
            // that reference missing vertices.
            set => m_aiTriangles = value != null ? (int[])value.Clone() : new int[0];
        }

        public int vertexCount => m_avVertices.Length;
        public bool isReadable { get; private set; } = true;

        /// <summary>
        /// Only clears isReadable; Unity also uploads the mesh data to the GPU.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }

        public void RecalculateBounds()
        {
            if (m_avVertices.Length == 0) { bounds = default(Bounds); return; }
            Bounds l_oBounds = new Bounds(m_avVertices[0], Vector3.zero);
            foreach (Vector3 l_v in m_avVertices) l_oBounds.Encapsulate(l_v);
            bounds = l_oBounds;
        }

        public void RecalculateNormals()
        {
            Vector3[] l_avNormals = new Vector3[m_avVertices.Length];
            for (int i = 0; i + 2 < m_aiTriangles.Length; i += 3)
            {
                int l_iA = m_aiTriangles[i], l_iB = m_aiTriangles[i + 1], l_iC = m_aiTriangles[i + 2];
                Vector3 l_vNormal = Vector3.Cross(m_avVertices[l_iB] - m_avVertices[l_iA], m_avVertices[l_iC] - m_avVertices[l_iA]);
                l_avNormals[l_iA] += l_vNormal;
                l_avNormals[l_iB] += l_vNormal;
                l_avNormals[l_iC] += l_vNormal;
            }
            for (int i = 0; i < l_avNormals.Length; i++) l_avNormals[i] = l_avNormals[i].normalized;
            normals = l_avNormals;
        }

        /// <summary>
        /// Uses each triangle's first edge and w = 1, ignoring uv, whereas Unity derives tangents
        /// from the UVs.
        /// </summary>
        public void RecalculateTangents()
        {
            Vector4[] l_avTangents = new Vector4[m_avVertices.Length];
            for (int i = 0; i + 2 < m_aiTriangles.Length; i += 3)
            {
                int l_iA = m_aiTriangles[i];
                Vector3 l_vEdge = (m_avVertices[m_aiTriangles[i + 1]] - m_avVertices[l_iA]).normalized;
                for (int j = 0; j < 3; j++) l_avTangents[m_aiTriangles[i + j]] = new Vector4(l_vEdge.x, l_vEdge.y, l_vEdge.z, 1f);
            }
            tangents = l_avTangents;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_oMesh;

        public Mesh sharedMesh
        {
            get => m_oMesh;
            set => m_oMesh = value;
        }

        public Mesh mesh
        {
            get
            {
                if (m_oMesh != null && m_oMesh.m_oOwner != this)
                {
                    Mesh l_oCopy = new Mesh();
                    l_oCopy.name = m_oMesh.name + " Instance";
                    l_oCopy.vertices = m_oMesh.vertices;
                    l_oCopy.triangles = m_oMesh.triangles;
                    l_oCopy.uv = (Vector2[])m_oMesh.uv.Clone();
                    l_oCopy.normals = (Vector3[])m_oMesh.normals.Clone();
                    l_oCopy.tangents = (Vector4[])m_oMesh.tangents.Clone();
                    l_oCopy.bounds = m_oMesh.bounds;
                    l_oCopy.m_oOwner = this;
                    m_oMesh = l_oCopy;
                }
                return m_oMesh;
            }
            set { m_oMesh = value; if (value != null) value.m_oOwner = this; }
        }
    }
}
