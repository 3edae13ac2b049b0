// Stand-in for UnityEngine.Component.
namespace UnityEngine
{
    public class Component : Object
    {
    }
}
