// Stand-in for Unity.AI.Navigation.NavMeshSurface: the stand-in navmesh is the ground plane everywhere (see NavMesh), so building bakes nothing.
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        public void BuildNavMesh()
        {
        }
    }
}
