// Stand-in for UnityEngine.BoxCollider: box geometry (center, size) in local space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => worldBox(center, size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 l_vLocal = transform.InverseTransformPoint(position) - center;
            Vector3 l_vHalf = size * 0.5f;
            l_vLocal = Vector3.Min(Vector3.Max(l_vLocal, -l_vHalf), l_vHalf);
            return transform.TransformPoint(l_vLocal + center);
        }
    }
}
