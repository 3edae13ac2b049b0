// Stand-in for UnityEngine.CircleCollider2D: circle geometry (offset, radius) in local space.
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        private float worldRadius()
        {
            Vector3 l_vScale = transform.lossyScale;
            return radius * Mathf.Max(Mathf.Abs(l_vScale.x), Mathf.Abs(l_vScale.y));
        }

        public override Bounds bounds
        {
            get
            {
                Vector2 l_vCenter = worldPoint(Vector2.zero);
                float l_fDiameter = worldRadius() * 2f;
                return new Bounds(new Vector3(l_vCenter.x, l_vCenter.y, transform.position.z), new Vector3(l_fDiameter, l_fDiameter, 0f));
            }
        }

        public override bool OverlapPoint(Vector2 point) => (point - worldPoint(Vector2.zero)).sqrMagnitude <= worldRadius() * worldRadius();

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 l_vCenter = worldPoint(Vector2.zero);
            Vector2 l_vDelta = position - l_vCenter;
            float l_fRadius = worldRadius();
            return l_vDelta.magnitude <= l_fRadius ? position : l_vCenter + l_vDelta.normalized * l_fRadius;
        }
    }
}
