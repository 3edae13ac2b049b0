// Stand-in for UnityEngine.Renderer and MeshRenderer: keeps materials, sorting and visibility state; bounds from the local shape.

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_aoMaterials = new Material[1];
        private readonly MaterialPropertyBlock m_oPropertyBlock = new MaterialPropertyBlock();
        public bool enabled = true;
        public uint renderingLayerMask = 1;

        public Material sharedMaterial
        {
            get => m_aoMaterials.Length > 0 ? m_aoMaterials[0] : null;
            set { if (m_aoMaterials.Length == 0) m_aoMaterials = new Material[1]; m_aoMaterials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_aoMaterials.Clone();
            set => m_aoMaterials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        public Material material
        {
            get
            {
                if (m_aoMaterials.Length == 0) return null;
                m_aoMaterials[0] = instance(m_aoMaterials[0]);
                return m_aoMaterials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_aoMaterials.Length; i++)
                {
                    m_aoMaterials[i] = instance(m_aoMaterials[i]);
                }
                return (Material[])m_aoMaterials.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material instance(Material _oMaterial)
        {
            if (_oMaterial == null || _oMaterial.m_oOwner == this) return _oMaterial;
            Material l_oCopy = new Material(_oMaterial);
            l_oCopy.name = _oMaterial.name + " (Instance)";
            l_oCopy.m_oOwner = this;
            return l_oCopy;
        }

        public void SetPropertyBlock(MaterialPropertyBlock _oBlock) { m_oPropertyBlock.copyFrom(_oBlock); }

        public void GetPropertyBlock(MaterialPropertyBlock _oBlock) { _oBlock.copyFrom(m_oPropertyBlock); }

        protected virtual Bounds getLocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

        public Bounds bounds
        {
            get
            {
                Bounds l_oLocal = getLocalBounds();
                Vector3 l_vMin = l_oLocal.min;
                Vector3 l_vMax = l_oLocal.max;
                Bounds l_oResult = new Bounds(transform.TransformPoint(l_vMin), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 l_vCorner = new Vector3((i & 1) != 0 ? l_vMax.x : l_vMin.x, (i & 2) != 0 ? l_vMax.y : l_vMin.y, (i & 4) != 0 ? l_vMax.z : l_vMin.z);
                    l_oResult.Encapsulate(transform.TransformPoint(l_vCorner));
                }
                return l_oResult;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds getLocalBounds()
        {
            MeshFilter l_oFilter = GetComponent<MeshFilter>();
            return l_oFilter != null && l_oFilter.sharedMesh != null ? l_oFilter.sharedMesh.bounds : base.getLocalBounds();
        }
    }
}
