// Stand-in for UnityEngine.Canvas and UnityEngine.UI.CanvasScaler: render settings kept as state.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public bool overrideSorting;
        public bool pixelPerfect;
        public float planeDistance = 100f;
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;

        public Canvas rootCanvas
        {
            get
            {
                Canvas l_oRoot = this;
                foreach (Canvas l_oCanvas in GetComponentsInParent<Canvas>(true)) l_oRoot = l_oCanvas;
                return l_oRoot;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
        public float referencePixelsPerUnit = 100f;
        private float m_fScaleFactor = 1f;

        public float scaleFactor
        {
            get
            {
                if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return m_fScaleFactor;
                float l_fWidth = Mathf.Log(Screen.width / referenceResolution.x, 2f);
                float l_fHeight = Mathf.Log(Screen.height / referenceResolution.y, 2f);
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand: return Mathf.Min(Screen.width / referenceResolution.x, Screen.height / referenceResolution.y);
                    case ScreenMatchMode.Shrink: return Mathf.Max(Screen.width / referenceResolution.x, Screen.height / referenceResolution.y);
                    default: return Mathf.Pow(2f, Mathf.Lerp(l_fWidth, l_fHeight, matchWidthOrHeight));
                }
            }
            set => m_fScaleFactor = value;
        }
    }
}
