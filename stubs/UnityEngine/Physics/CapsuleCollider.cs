// Stand-in for UnityEngine.CapsuleCollider: capsule geometry (center, radius, height, direction axis 0/1/2) in local space.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 l_vSize = Vector3.one * (2f * radius);
                l_vSize[direction] = Mathf.Max(height, 2f * radius);
                return worldBox(center, l_vSize);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 l_vLocal = transform.InverseTransformPoint(position) - center;
            float l_fHalf = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 l_vAxisPoint = Vector3.zero;
            l_vAxisPoint[direction] = Mathf.Clamp(l_vLocal[direction], -l_fHalf, l_fHalf);
            Vector3 l_vDelta = l_vLocal - l_vAxisPoint;
            if (l_vDelta.magnitude > radius) l_vLocal = l_vAxisPoint + l_vDelta.normalized * radius;
            return transform.TransformPoint(l_vLocal + center);
        }
    }
}
