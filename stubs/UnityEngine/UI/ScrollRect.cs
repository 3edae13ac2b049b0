// Stand-in for UnityEngine.UI.ScrollRect: scroll position kept as a normalized value; no scrolling physics.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : EventSystems.UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 m_vNormalizedPosition = new Vector2(0f, 1f);
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float scrollSensitivity = 1f;
        public Vector2 velocity;
        public Scrollbar horizontalScrollbar;
        public Scrollbar verticalScrollbar;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get => m_vNormalizedPosition;
            set
            {
                if (m_vNormalizedPosition == value) return;
                m_vNormalizedPosition = value;
                if (horizontalScrollbar != null) horizontalScrollbar.SetValueWithoutNotify(value.x);
                if (verticalScrollbar != null) verticalScrollbar.SetValueWithoutNotify(value.y);
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition { get => m_vNormalizedPosition.x; set => normalizedPosition = new Vector2(value, m_vNormalizedPosition.y); }
        public float verticalNormalizedPosition { get => m_vNormalizedPosition.y; set => normalizedPosition = new Vector2(m_vNormalizedPosition.x, value); }

        public void StopMovement() { velocity = Vector2.zero; }
    }
}
