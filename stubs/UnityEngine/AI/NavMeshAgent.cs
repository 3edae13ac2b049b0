// Stand-in for UnityEngine.AI.NavMeshAgent: keeps its settings and destination; its path goes straight from its position to the destination (it does not steer itself).
namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 m_vDestination;
        private NavMeshPath m_oPath = new NavMeshPath();

        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int agentTypeID { get; set; }
        public bool hasPath => m_oPath.status != NavMeshPathStatus.PathInvalid;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, m_vDestination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            m_vDestination = target;
            return NavMesh.CalculatePath(transform.position, target, areaMask, m_oPath);
        }


        public bool SetPath(NavMeshPath path)
        {
            Vector3[] l_avCorners = path.corners;
            if (l_avCorners.Length == 0) { ResetPath(); return false; }
            m_vDestination = l_avCorners[l_avCorners.Length - 1];
            return NavMesh.CalculatePath(transform.position, m_vDestination, areaMask, m_oPath);
        }

        public void ResetPath() => m_oPath.ClearCorners();

    }
}
