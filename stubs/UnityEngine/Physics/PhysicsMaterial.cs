// Stand-in for UnityEngine.PhysicsMaterial: its friction setting (state only).
namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
    }
}
