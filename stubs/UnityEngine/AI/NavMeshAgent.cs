// Stand-in for UnityEngine.AI.NavMeshAgent: the agent settings the game keeps (the stand-in navmesh has no agent types).
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int agentTypeID { get; set; }
    }
}
