// Stand-in for UnityEngine.BoxCollider2D: box geometry (offset, size) in local space; bounds and point test computed for real.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 l_vHalf = size * 0.5f;
                Bounds l_oBounds = new Bounds(worldPoint(-l_vHalf), Vector3.zero);
                l_oBounds.Encapsulate(worldPoint(l_vHalf));
                l_oBounds.Encapsulate(worldPoint(new Vector2(l_vHalf.x, -l_vHalf.y)));
                l_oBounds.Encapsulate(worldPoint(new Vector2(-l_vHalf.x, l_vHalf.y)));
                return l_oBounds;
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l_vLocal = localPoint(point);
            return Mathf.Abs(l_vLocal.x) <= size.x * 0.5f && Mathf.Abs(l_vLocal.y) <= size.y * 0.5f;
        }
    }
}
