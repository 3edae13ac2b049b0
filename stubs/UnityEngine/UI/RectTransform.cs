// Stand-in for UnityEngine.RectTransform: anchors, pivot and size relative to the parent rect; localPosition follows anchoredPosition.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 m_vAnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_vAnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_vPivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_vSizeDelta = new Vector2(100f, 100f);
        private Vector2 m_vAnchoredPosition;
        private float m_fZ;

        public Vector2 pivot { get => m_vPivot; set => m_vPivot = value; }
        public Vector2 sizeDelta { get => m_vSizeDelta; set => m_vSizeDelta = value; }

        private Rect parentRect => parent is RectTransform l_oParent ? l_oParent.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 anchorReference
        {
            get
            {
                Rect l_oParent = parentRect;
                Vector2 l_vAnchor = m_vAnchorMin + Vector2.Scale(m_vAnchorMax - m_vAnchorMin, m_vPivot);
                return l_oParent.position + Vector2.Scale(l_oParent.size, l_vAnchor);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 l_v = anchorReference + m_vAnchoredPosition;
                return new Vector3(l_v.x, l_v.y, m_fZ);
            }
            set
            {
                m_vAnchoredPosition = new Vector2(value.x, value.y) - anchorReference;
                m_fZ = value.z;
                hasChanged = true;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 l_vSize = Vector2.Scale(parentRect.size, m_vAnchorMax - m_vAnchorMin) + m_vSizeDelta;
                return new Rect(-Vector2.Scale(m_vPivot, l_vSize), l_vSize);
            }
        }

        public Vector2 offsetMin
        {
            get => m_vAnchoredPosition - Vector2.Scale(m_vSizeDelta, m_vPivot);
            set
            {
                Vector2 l_vOffset = value - offsetMin;
                m_vSizeDelta -= l_vOffset;
                m_vAnchoredPosition += Vector2.Scale(l_vOffset, Vector2.one - m_vPivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_vAnchoredPosition + Vector2.Scale(m_vSizeDelta, Vector2.one - m_vPivot);
            set
            {
                Vector2 l_vOffset = value - offsetMax;
                m_vSizeDelta += l_vOffset;
                m_vAnchoredPosition += Vector2.Scale(l_vOffset, m_vPivot);
            }
        }
    }
}
