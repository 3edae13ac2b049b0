// Stand-in for UnityEngine's inspector and scripting attributes the game uses (SerializeField, Header, Range, RequireComponent, DefaultExecutionOrder ...); inspector-only arguments are taken and not kept.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    public sealed class SerializeReference : Attribute { }
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string _sHeader) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float _fMin, float _fMax) { }
    }

    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float _fMin) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string _sTooltip) { }
    }

    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int _iMinLines, int _iMaxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float _fHeight) { }
    }

    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool _bShowAlpha, bool _bHdr) { }
    }

    // AddComponent adds the required component first
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_oType;
        /// <summary>
        /// This takes one type only. Unity's RequireComponent also has two- and three-type
        /// constructors and keeps the types in m_Type0 to m_Type2.
        /// </summary>
        public RequireComponent(Type _oRequired) { m_oType = _oRequired; }
    }

    // EngineLoop runs lower orders first
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int _iOrder) { order = _iOrder; }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    /// <summary>
    /// Only one member here. Unity's enum also has AfterSceneLoad, BeforeSceneLoad,
    /// AfterAssembliesLoaded and BeforeSplashScreen.
    /// </summary>
    public enum RuntimeInitializeLoadType { SubsystemRegistration }

    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType _eLoadType) { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string _sOldName) { }
    }
}

// the game only names this namespace
namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute { }
}
