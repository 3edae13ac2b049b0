// Stand-in for UnityEngine.PolygonCollider2D: polygon paths in local space; bounds and point tests computed for real.
using System.Collections.Generic;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> m_aavPaths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public void SetPath(int index, Vector2[] points)
        {
            while (m_aavPaths.Count <= index) m_aavPaths.Add(new Vector2[0]);
            m_aavPaths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
        }

        public override Bounds bounds
        {
            get
            {
                bool l_bFirst = true;
                Bounds l_oBounds = new Bounds(worldPoint(Vector2.zero), Vector3.zero);
                foreach (Vector2[] l_avPath in m_aavPaths)
                {
                    foreach (Vector2 l_v in l_avPath)
                    {
                        Vector3 l_vWorld = worldPoint(l_v);
                        if (l_bFirst) l_oBounds = new Bounds(l_vWorld, Vector3.zero);
                        else l_oBounds.Encapsulate(l_vWorld);
                        l_bFirst = false;
                    }
                }
                return l_oBounds;
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l_vLocal = localPoint(point);
            bool l_bInside = false;
            foreach (Vector2[] l_avPath in m_aavPaths)
            {
                for (int i = 0, j = l_avPath.Length - 1; i < l_avPath.Length; j = i++)
                {
                    Vector2 a = l_avPath[i], b = l_avPath[j];
                    if ((a.y > l_vLocal.y) != (b.y > l_vLocal.y) && l_vLocal.x < (b.x - a.x) * (l_vLocal.y - a.y) / (b.y - a.y) + a.x)
                        l_bInside = !l_bInside;
                }
            }
            return l_bInside;
        }
    }
}
