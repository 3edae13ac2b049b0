// Stand-in for UnityEngine.UI.ScrollRect: scroll position kept as a normalized value; no scrolling physics.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : EventSystems.UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 m_vNormalizedPosition = new Vector2(0f, 1f);
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get => m_vNormalizedPosition;
            set
            {
                // Setting invokes onValueChanged at once and moves no content; Unity moves content
                // and reports in LateUpdate.
                if (m_vNormalizedPosition == value) return;
                m_vNormalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition { get => m_vNormalizedPosition.x; set => normalizedPosition = new Vector2(value, m_vNormalizedPosition.y); }
        public float verticalNormalizedPosition { get => m_vNormalizedPosition.y; set => normalizedPosition = new Vector2(m_vNormalizedPosition.x, value); }
    }
}
