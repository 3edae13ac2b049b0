// Stand-in for UnityEngine.PhysicsMaterial2D: friction and bounciness settings (state only).
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }

        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }
}
