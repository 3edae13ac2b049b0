// Stand-in for UnityEngine.Physics2D: no simulation; every query reports the 2D colliders the host says are under the pointer (standInHits) that pass the layer mask and lie along the ray within its distance (their bounds), else nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        public static List<Collider2D> standInHits = new List<Collider2D>();

        private static RaycastHit2D[] query(Vector2 _vOrigin, Vector2 _vDirection, float _fMaxDistance, int _iMask)
        {
            List<RaycastHit2D> l_aoHits = new List<RaycastHit2D>();
            foreach (Collider2D l_oCollider in standInHits)
            {
                if (l_oCollider == null || !l_oCollider.enabled || !l_oCollider.gameObject.activeInHierarchy) continue;
                if ((_iMask & (1 << l_oCollider.gameObject.layer)) == 0) continue;
                Vector2 l_vPoint = l_oCollider.OverlapPoint(_vOrigin) ? _vOrigin : l_oCollider.ClosestPoint(_vOrigin);
                Vector2 l_vDelta = _vOrigin - l_vPoint;
                float l_fDistance = l_vDelta.magnitude;
                if (_vDirection != Vector2.zero)
                {
                    Bounds l_oBounds = l_oCollider.bounds;
                    l_oBounds.center = new Vector3(l_oBounds.center.x, l_oBounds.center.y, 0f);
                    // Hits are tested against the collider's axis-aligned bounds rather than its
                    // shape as in Unity, so a ray passing near a corner of a rotated or round
                    // collider can still hit it.
                    if (!Physics.enter(l_oBounds, _vOrigin, ((Vector3)_vDirection).normalized, out l_fDistance) || l_fDistance > _fMaxDistance) continue;
                    l_vPoint = l_oCollider.ClosestPoint(_vOrigin + _vDirection.normalized * l_fDistance);
                }
                else if (l_fDistance > _fMaxDistance) continue;
                Vector2 l_vNormal = _vDirection == Vector2.zero && l_fDistance > 0f ? l_vDelta / l_fDistance : -_vDirection.normalized;
                l_aoHits.Add(new RaycastHit2D { collider = l_oCollider, point = l_vPoint, normal = l_vNormal, distance = l_fDistance });
            }
            l_aoHits.Sort((_oA, _oB) => _oA.distance.CompareTo(_oB.distance));
            return l_aoHits.ToArray();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => query(origin, direction, distance, layerMask);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => System.Array.ConvertAll(query(point, Vector2.zero, radius, layerMask), h => h.collider);
    }
}
