// Stand-in for UnityEngine.AI.NavMeshAgent: keeps its settings and destination; its path goes straight from its position to the destination (it does not steer itself).
namespace UnityEngine.AI
{

    public class NavMeshAgent : Behaviour
    {
        private Vector3 m_vDestination;
        private NavMeshPath m_oPath = new NavMeshPath();

        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int agentTypeID { get; set; }
        public bool hasPath => m_oPath.status != NavMeshPathStatus.PathInvalid;


        public void ResetPath() => m_oPath.ClearCorners();

    }
}
