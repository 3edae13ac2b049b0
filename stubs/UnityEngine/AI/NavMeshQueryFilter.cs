// Stand-in for UnityEngine.AI.NavMeshQueryFilter: area mask and agent type of a query.
namespace UnityEngine.AI
{
    public struct NavMeshQueryFilter
    {
        public int areaMask { get; set; }
        public int agentTypeID { get; set; }
    }
}
