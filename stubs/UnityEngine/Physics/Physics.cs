// Stand-in for UnityEngine.Physics: no simulation; every query reports the colliders the host says are under the pointer (standInHits) that pass the layer mask and lie along the ray within its distance (their bounds, widened by the cast radius), else nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static List<Collider> standInHits = new List<Collider>();

        /// <summary>
        /// Empty: with no physics engine there is nothing to sync, unlike Unity, which applies
        /// pending Transform changes to the physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        private static RaycastHit[] query(Vector3 _vOrigin, Vector3 _vDirection, float _fMaxDistance, int _iMask, QueryTriggerInteraction _eTriggers, float _fRadius = 0f)
        {
            List<RaycastHit> l_aoHits = new List<RaycastHit>();
            // UseGlobal counts as Collide here; Unity follows Physics.queriesHitTriggers, which is
            // true by default.
            bool l_bTriggers = _eTriggers != QueryTriggerInteraction.Ignore;
            foreach (Collider l_oCollider in standInHits)
            {
                if (l_oCollider == null || !l_oCollider.enabled || !l_oCollider.gameObject.activeInHierarchy) continue;
                if ((_iMask & (1 << l_oCollider.gameObject.layer)) == 0 || (l_oCollider.isTrigger && !l_bTriggers)) continue;
                Vector3 l_vPoint = l_oCollider.ClosestPoint(_vOrigin);
                Vector3 l_vDelta = _vOrigin - l_vPoint;
                float l_fDistance = l_vDelta.magnitude;
                if (_vDirection != Vector3.zero)
                {
                    Bounds l_oBounds = l_oCollider.bounds;
                    l_oBounds.extents += Vector3.one * _fRadius;
                    // A ray starting inside a collider's box hits it at distance 0, whereas
                    // Unity's Raycast skips colliders that contain the origin.
                    if (!enter(l_oBounds, _vOrigin, _vDirection.normalized, out l_fDistance) || l_fDistance > _fMaxDistance) continue;
                    l_vPoint = l_oCollider.ClosestPoint(_vOrigin + _vDirection.normalized * l_fDistance);
                }
                else if (l_fDistance > _fMaxDistance + _fRadius) continue;
                Vector3 l_vNormal = _vDirection == Vector3.zero && l_fDistance > 0f ? l_vDelta / l_fDistance : -_vDirection.normalized;
                l_aoHits.Add(new RaycastHit { collider = l_oCollider, point = l_vPoint, normal = l_vNormal, distance = l_fDistance });
            }
            // Hits are sorted nearest first; Unity's RaycastAll gives them in no set order.
            l_aoHits.Sort((_oA, _oB) => _oA.distance.CompareTo(_oB.distance));
            return l_aoHits.ToArray();
        }

        internal static bool enter(Bounds _oBounds, Vector3 _vOrigin, Vector3 _vDirection, out float _fDistance)
        {
            float l_fEnter = 0f, l_fExit = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float l_fMin = _oBounds.min[i] - _vOrigin[i], l_fMax = _oBounds.max[i] - _vOrigin[i];
                if (Mathf.Abs(_vDirection[i]) < 1e-8f)
                {
                    if (l_fMin > 0f || l_fMax < 0f) { _fDistance = 0f; return false; }
                    continue;
                }
                float l_fA = l_fMin / _vDirection[i], l_fB = l_fMax / _vDirection[i];
                l_fEnter = Mathf.Max(l_fEnter, Mathf.Min(l_fA, l_fB));
                l_fExit = Mathf.Min(l_fExit, Mathf.Max(l_fA, l_fB));
            }
            _fDistance = l_fEnter;
            return l_fEnter <= l_fExit;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => query(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Length > 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] l_aoHits = query(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = l_aoHits.Length > 0 ? l_aoHits[0] : default;
            return l_aoHits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => query(origin, direction, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => query(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => query(origin, direction, maxDistance, layerMask, queryTriggerInteraction, radius);

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => query(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, radius);

        /// <summary>
        /// point2 is ignored, so only a sphere sweep from point1 is tested, unlike Unity, which
        /// sweeps the whole capsule.
        /// </summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => query(point1, direction, maxDistance, layerMask, queryTriggerInteraction, radius);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => System.Array.ConvertAll(query(position, Vector3.zero, radius, layerMask, queryTriggerInteraction), h => h.collider);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => System.Array.ConvertAll(query(point0, point1 - point0, (point1 - point0).magnitude, layerMask, queryTriggerInteraction, radius), h => h.collider);
    }
}
