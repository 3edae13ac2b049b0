// Stand-in for UnityEngine.EventSystems.UIBehaviour and UnityEngine.UI.Graphic, MaskableGraphic and Image: colour, material and sprite state; no mesh is built.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        private static Material ms_oDefaultMaterial;
        protected Material m_Material;
        public bool raycastTarget = true;
        public Vector4 raycastPadding;

        public virtual Color color { get; set; } = Color.white;

        public static Material defaultGraphicMaterial => ms_oDefaultMaterial ?? (ms_oDefaultMaterial = new Material(Shader.Find("UI/Default")));
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material ?? defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
    }

    public class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        private float m_fFillAmount = 1f;
        public Sprite sprite;
        public Sprite overrideSprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public int fillOrigin;
        public bool fillClockwise = true;
        public bool fillCenter = true;
        public bool preserveAspect;
        public bool useSpriteMesh;
        public float pixelsPerUnitMultiplier = 1f;
        public float alphaHitTestMinimumThreshold;

        public float fillAmount { get => m_fFillAmount; set => m_fFillAmount = Mathf.Clamp01(value); }
        public Sprite activeSprite => overrideSprite != null ? overrideSprite : sprite;
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;
        public bool hasBorder => activeSprite != null && activeSprite.border.sqrMagnitude > 0f;

        public void SetNativeSize()
        {
            RectTransform l_oRect = rectTransform;
            if (activeSprite == null || l_oRect == null) return;
            l_oRect.anchorMax = l_oRect.anchorMin;
            l_oRect.sizeDelta = activeSprite.rect.size / pixelsPerUnitMultiplier;
        }
    }
}
