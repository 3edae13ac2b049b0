// Stand-in for UnityEngine.PhysicsMaterial: friction and bounciness settings (state only).
namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }

        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
    }
}
