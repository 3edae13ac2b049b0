// Stand-in for UnityEngine.AI.NavMeshHit: the point a navmesh query found.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }
}
