// Stand-in for UnityEngine.Physics2D: no simulation; every query reports the 2D colliders the host says are under the pointer (standInHits) that pass the layer mask, else nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static List<Collider2D> standInHits = new List<Collider2D>();
        public static bool queriesHitTriggers = true;
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private static RaycastHit2D[] query(Vector2 _vOrigin, Vector2 _vDirection, float _fMaxDistance, int _iMask)
        {
            List<RaycastHit2D> l_aoHits = new List<RaycastHit2D>();
            foreach (Collider2D l_oCollider in standInHits)
            {
                if (l_oCollider == null || !l_oCollider.enabled || !l_oCollider.gameObject.activeInHierarchy) continue;
                if ((_iMask & (1 << l_oCollider.gameObject.layer)) == 0 || (l_oCollider.isTrigger && !queriesHitTriggers)) continue;
                Vector2 l_vPoint = l_oCollider.OverlapPoint(_vOrigin) ? _vOrigin : l_oCollider.ClosestPoint(_vOrigin);
                Vector2 l_vDelta = _vOrigin - l_vPoint;
                float l_fDistance = l_vDelta.magnitude;
                if (l_fDistance > _fMaxDistance) continue;
                Vector2 l_vNormal = l_fDistance > 0f ? l_vDelta / l_fDistance : -_vDirection.normalized;
                float l_fFraction = float.IsInfinity(_fMaxDistance) || _fMaxDistance <= 0f ? 0f : l_fDistance / _fMaxDistance;
                l_aoHits.Add(new RaycastHit2D { collider = l_oCollider, point = l_vPoint, normal = l_vNormal, distance = l_fDistance, fraction = l_fFraction });
            }
            l_aoHits.Sort((_oA, _oB) => _oA.distance.CompareTo(_oB.distance));
            return l_aoHits.ToArray();
        }

        private static Collider2D[] colliders(RaycastHit2D[] _aoHits)
        {
            Collider2D[] l_aoColliders = new Collider2D[_aoHits.Length];
            for (int i = 0; i < _aoHits.Length; i++) l_aoColliders[i] = _aoHits[i].collider;
            return l_aoColliders;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] l_aoHits = query(origin, direction, distance, layerMask);
            return l_aoHits.Length > 0 ? l_aoHits[0] : default;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => query(origin, direction, distance, layerMask);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] l_aoHits = query(point, Vector2.zero, radius, layerMask);
            return l_aoHits.Length > 0 ? l_aoHits[0].collider : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => colliders(query(point, Vector2.zero, radius, layerMask));

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapCircle(point, 0f, layerMask);
    }
}
