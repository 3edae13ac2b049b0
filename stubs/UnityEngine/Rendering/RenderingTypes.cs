// Stand-in for small UnityEngine.Rendering types (CompareFunction, SortingGroup, RenderingLayerMask, GraphicsBuffer), the URP and TextCore namespaces.
namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    /// <summary>
    /// Empty, unlike Unity's SortingGroup, which carries sorting layer and order settings.
    /// </summary>
    public class SortingGroup : Behaviour
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
    }
}

namespace UnityEngine
{
    public struct RenderingLayerMask
    {
        public uint value;

        public static implicit operator uint(RenderingLayerMask _oMask) { return _oMask.value; }
        public static implicit operator RenderingLayerMask(int _iValue) { return new RenderingLayerMask { value = (uint)_iValue }; }
    }

    public sealed class GraphicsBuffer
    {
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
    }
}
