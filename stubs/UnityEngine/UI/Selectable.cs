// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, Slider and Scrollbar: values, interactable state and their UnityEvents.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            foreach (CanvasGroup l_oGroup in GetComponentsInParent<CanvasGroup>())
            {
                if (!l_oGroup.enabled) continue;
                if (!l_oGroup.interactable) return false;
                if (l_oGroup.ignoreParentGroups) break;
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem l_oSystem = EventSystem.current;
            // With no EventSystem this calls OnSelect directly, whereas Unity's Select then does
            // nothing.
            if (l_oSystem != null) l_oSystem.SetSelectedGameObject(gameObject);
            else OnSelect(null);
        }

        public virtual void OnSelect(BaseEventData _oData) { }
        public virtual void OnDeselect(BaseEventData _oData) { }
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float m_fMaxValue = 1f;
        private float m_fValue;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value { get => m_fValue; set => set(value, true); }
        public float maxValue { get => m_fMaxValue; set { m_fMaxValue = value; set(m_fValue, true); } }

        public void SetValueWithoutNotify(float _fValue) { set(_fValue, false); }

        private void set(float _fValue, bool _bNotify)
        {
            // The range is fixed from zero to maxValue, with no minValue or whole-number rounding
            // as Unity's Slider has.
            float l_fValue = Mathf.Clamp(_fValue, 0f, m_fMaxValue);
            if (m_fValue == l_fValue) return;
            m_fValue = l_fValue;
            if (_bNotify) onValueChanged.Invoke(l_fValue);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        private float m_fValue;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get => m_fValue;
            set
            {
                float l_fValue = Mathf.Clamp01(value);
                if (m_fValue == l_fValue) return;
                m_fValue = l_fValue;
                onValueChanged.Invoke(l_fValue);
            }
        }
    }
}
