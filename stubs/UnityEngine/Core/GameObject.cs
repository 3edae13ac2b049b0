// Stand-in for UnityEngine.GameObject.
namespace UnityEngine
{
    public class GameObject : Object
    {
    }
}
