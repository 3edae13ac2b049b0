// Stand-in for UnityEngine.ScriptableObject.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
