// Stand-in for UnityEngine.AI.NavMeshData: a baked navmesh handle (state only).
namespace UnityEngine.AI
{
    public class NavMeshData : Object
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public NavMeshData() { }
        public NavMeshData(int agentTypeID) { }
    }
}
