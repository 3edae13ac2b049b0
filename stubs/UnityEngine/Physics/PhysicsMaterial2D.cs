// Stand-in for UnityEngine.PhysicsMaterial2D: the game only names it as a collider's material.
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
    }
}
