// Stand-in for UnityEngine.UI layout groups, LayoutRebuilder and UnityEngine.CanvasGroup: layout itself is engine machinery and is not computed.
namespace UnityEngine.UI
{
    public class LayoutGroup : EventSystems.UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform _oLayoutRoot) { }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        private float m_fAlpha = 1f;
        public bool interactable = true;
        public bool ignoreParentGroups;

        public float alpha { get => m_fAlpha; set => m_fAlpha = Mathf.Clamp01(value); }
    }
}
