// Stand-in for UnityEngine.EventSystems.UIBehaviour and UnityEngine.UI.Graphic, MaskableGraphic and Image: colour, material and sprite state; no mesh is built.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        private static Material ms_oDefaultMaterial;
        private Material m_oMaterial;

        public virtual Color color { get; set; } = Color.white;
        public virtual Material defaultMaterial => ms_oDefaultMaterial ?? (ms_oDefaultMaterial = new Material(Shader.Find("UI/Default")));
        public virtual Material material { get => m_oMaterial ?? defaultMaterial; set => m_oMaterial = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float m_fFillAmount = 1f;
        public Sprite sprite;

        public float fillAmount { get => m_fFillAmount; set => m_fFillAmount = Mathf.Clamp01(value); }
    }
}
