// Stand-in for UnityEngine.AI.NavMesh: no baking; the navmesh is the ground plane (y = 0): paths go straight from start to target, a sampled point drops onto the plane if that is within maxDistance; loaded data is kept as state.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;
        private static readonly List<NavMeshData> ms_aoData = new List<NavMeshData>();

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.setStraight(sourcePosition, targetPosition);
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            float l_fDistance = Mathf.Abs(sourcePosition.y);
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z), normal = Vector3.up, distance = l_fDistance, mask = areaMask == AllAreas ? 1 : areaMask, hit = l_fDistance <= maxDistance };
            return hit.hit;
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (navMeshData != null && !ms_aoData.Contains(navMeshData)) ms_aoData.Add(navMeshData);
            return new NavMeshDataInstance(navMeshData);
        }

        public static void RemoveNavMeshData(NavMeshDataInstance handle) => ms_aoData.Remove(handle.data);

        internal static bool isLoaded(NavMeshData _oData) => ms_aoData.Contains(_oData);
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshData data;

        internal NavMeshDataInstance(NavMeshData _oData) { data = _oData; }

        public bool valid => data != null && NavMesh.isLoaded(data);
        public Object owner { get; set; }

        public void Remove() => NavMesh.RemoveNavMeshData(this);
    }
}
