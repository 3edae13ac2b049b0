// Stand-in for small UnityEngine.Rendering types (CompareFunction, ShadowCastingMode, SortingGroup, RenderingLayerMask, GraphicsBuffer), the URP and TextCore namespaces.
namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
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
        public static implicit operator RenderingLayerMask(uint _uValue) { return new RenderingLayerMask { value = _uValue }; }
        public static implicit operator int(RenderingLayerMask _oMask) { return (int)_oMask.value; }
        public static implicit operator RenderingLayerMask(int _iValue) { return new RenderingLayerMask { value = (uint)_iValue }; }
    }

    public sealed class GraphicsBuffer
    {
        public enum Target { Vertex = 1, Index = 2, Structured = 16 }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
    }
}
