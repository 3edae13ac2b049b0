// Stand-in for UnityEngine.Object: the base of every engine object (name, identity, destruction).
namespace UnityEngine
{
    public class Object
    {
    }
}
