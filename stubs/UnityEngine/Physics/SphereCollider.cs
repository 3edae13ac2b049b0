// Stand-in for UnityEngine.SphereCollider: sphere geometry (center, radius) in local space.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                float l_fRadius = radius * maxScale();
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * l_fRadius));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 l_vCenter = transform.TransformPoint(center);
            Vector3 l_vDelta = position - l_vCenter;
            float l_fRadius = radius * maxScale();
            return l_vDelta.magnitude <= l_fRadius ? position : l_vCenter + l_vDelta.normalized * l_fRadius;
        }
    }
}
