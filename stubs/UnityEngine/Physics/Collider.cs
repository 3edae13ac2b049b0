// Stand-in for UnityEngine.Collider: base of the 3D colliders; keeps its settings, bounds and closest point computed from the transform.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public PhysicsMaterial material { get => sharedMaterial; set => sharedMaterial = value; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// Uses the axis-aligned bounds, so for rotated or round colliders the point can differ
        /// from Unity, which measures against the collider's actual shape.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        protected Bounds worldBox(Vector3 _vCenter, Vector3 _vSize)
        {
            Transform l_oT = transform;
            Vector3 l_vScale = l_oT.lossyScale;
            Vector3 l_vHalf = Vector3.Scale(_vSize * 0.5f, l_vScale);
            Quaternion l_qRot = l_oT.rotation;
            Vector3 l_vX = l_qRot * Vector3.right * l_vHalf.x, l_vY = l_qRot * Vector3.up * l_vHalf.y, l_vZ = l_qRot * Vector3.forward * l_vHalf.z;
            Vector3 l_vExtents = new Vector3(
                Mathf.Abs(l_vX.x) + Mathf.Abs(l_vY.x) + Mathf.Abs(l_vZ.x),
                Mathf.Abs(l_vX.y) + Mathf.Abs(l_vY.y) + Mathf.Abs(l_vZ.y),
                Mathf.Abs(l_vX.z) + Mathf.Abs(l_vY.z) + Mathf.Abs(l_vZ.z));
            return new Bounds(l_oT.TransformPoint(_vCenter), l_vExtents * 2f);
        }

        protected float maxScale()
        {
            Vector3 l_vScale = transform.lossyScale;
            return Mathf.Max(Mathf.Abs(l_vScale.x), Mathf.Max(Mathf.Abs(l_vScale.y), Mathf.Abs(l_vScale.z)));
        }
    }
}
