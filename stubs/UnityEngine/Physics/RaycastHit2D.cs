// Stand-in for UnityEngine.RaycastHit2D: the result of a 2D query.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
    }
}
