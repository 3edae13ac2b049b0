// Stand-in for Unity.AI.Navigation.NavMeshModifier: per-object navmesh build settings (state only).
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
        public bool ignoreFromBuild { get; set; }
        public bool overrideGenerateLinks { get; set; }
        public bool generateLinks { get; set; }
    }
}
