// Stand-in for UnityEngine.Collider2D: base of the 2D colliders; keeps its settings, with bounds and point tests computed from the transform.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public virtual Bounds bounds => new Bounds(worldPoint(Vector2.zero), Vector3.zero);

        public virtual bool OverlapPoint(Vector2 point) => false;

        public virtual Vector2 ClosestPoint(Vector2 position) => bounds.ClosestPoint(new Vector3(position.x, position.y, bounds.center.z));

        protected Vector2 worldPoint(Vector2 _vLocal) => transform.TransformPoint(_vLocal + offset);

        protected Vector2 localPoint(Vector2 _vWorld) => (Vector2)transform.InverseTransformPoint(new Vector3(_vWorld.x, _vWorld.y, transform.position.z)) - offset;
    }
}
