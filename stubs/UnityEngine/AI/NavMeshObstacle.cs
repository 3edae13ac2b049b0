// Stand-in for UnityEngine.AI.NavMeshObstacle: keeps its shape and carving settings (radius and height are read from the size, like Unity).
namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape { Capsule, Box }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public float radius
        {
            get => size.x * 0.5f;
            set => size = new Vector3(value * 2f, size.y, value * 2f);
        }

        public float height
        {
            get => size.y;
            set => size = new Vector3(size.x, value, size.z);
        }
    }
}
