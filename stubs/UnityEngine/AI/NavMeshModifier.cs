// Stand-in for Unity.AI.Navigation.NavMeshModifier: per-object navmesh build settings (state only).
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshModifier : MonoBehaviour
    {
    }
}
