// Stand-in for UnityEngine.MeshCollider: keeps its mesh and settings; bounds come from the mesh's bounds and the transform.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds => sharedMesh == null ? base.bounds : worldBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
    }
}
