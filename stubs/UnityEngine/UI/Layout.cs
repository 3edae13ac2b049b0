// Stand-in for UnityEngine.UI layout components (layout groups, LayoutElement, ContentSizeFitter, LayoutRebuilder) and CanvasGroup: settings kept as state; layout itself is engine machinery and is not computed.
namespace UnityEngine.UI
{
    public class LayoutGroup : EventSystems.UIBehaviour
    {
        public TextAnchor childAlignment;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth = true;
        public bool childControlHeight = true;
        public bool reverseArrangement;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class LayoutElement : EventSystems.UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f;
        public float minHeight = -1f;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
        public float flexibleWidth = -1f;
        public float flexibleHeight = -1f;
    }

    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform _oLayoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform _oRect) { }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class CanvasGroup : Behaviour
    {
        private float m_fAlpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        public float alpha { get => m_fAlpha; set => m_fAlpha = Mathf.Clamp01(value); }
    }
}
