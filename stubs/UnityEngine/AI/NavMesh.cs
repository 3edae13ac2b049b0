// Stand-in for UnityEngine.AI.NavMesh: no baking; the navmesh is the ground plane (y = 0): paths go straight from start to target, a sampled point drops onto the plane if that is within maxDistance.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.setStraight(sourcePosition, targetPosition);
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Mathf.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
