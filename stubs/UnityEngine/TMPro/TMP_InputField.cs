// Stand-in for TMPro.TMP_InputField: text, caret and focus state with its events; typeLine() feeds a typed line to the focused field and submits it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        private static TMP_InputField ms_oFocused;
        private static int ms_iActivations;
        private string m_sText = "";
        private int m_iCaret;
        private int m_iAnchor;
        public bool readOnly;
        public TMP_Text textComponent;
        public SubmitEvent onSubmit = new SubmitEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public static TMP_InputField focused => ms_oFocused != null && ms_oFocused.isActiveAndEnabled ? ms_oFocused : null;

        public string text
        {
            get => m_sText;
            set
            {
                string l_sText = value ?? "";
                if (l_sText == m_sText) return;
                m_sText = l_sText;
                m_iCaret = Mathf.Min(m_iCaret, m_sText.Length);
                m_iAnchor = Mathf.Min(m_iAnchor, m_sText.Length);
                if (textComponent != null) textComponent.text = m_sText;
                onValueChanged.Invoke(m_sText);
            }
        }

        public int caretPosition { get => m_iCaret; set { m_iCaret = Mathf.Clamp(value, 0, m_sText.Length); m_iAnchor = m_iCaret; } }
        public int selectionAnchorPosition { get => m_iAnchor; set => m_iAnchor = Mathf.Clamp(value, 0, m_sText.Length); }
        public int selectionFocusPosition { get => m_iCaret; set => m_iCaret = Mathf.Clamp(value, 0, m_sText.Length); }

        public void ActivateInputField()
        {
            // Focus moves here at once, with the whole text selected, while TMP_InputField defers
            // activation to its next update.
            if (!isActiveAndEnabled || !IsInteractable()) return;
            ms_iActivations++;
            if (ms_oFocused == this) return;
            if (ms_oFocused != null) ms_oFocused.DeactivateInputField();
            ms_oFocused = this;
            m_iCaret = m_sText.Length;
            m_iAnchor = 0;
        }

        public void DeactivateInputField(bool _bClearSelection = false)
        {
            if (ms_oFocused != this) return;
            ms_oFocused = null;
            onEndEdit.Invoke(m_sText);
        }

        public override void OnSelect(BaseEventData _oData) { ActivateInputField(); }
        public override void OnDeselect(BaseEventData _oData) { DeactivateInputField(); }

        public override void Select()
        {
            base.Select();
            ActivateInputField();
        }

        protected virtual void OnDisable() { DeactivateInputField(); }

        public static bool typeLine(string _sLine)
        {
            TMP_InputField l_oField = focused;
            if (l_oField == null || l_oField.readOnly) return false;
            l_oField.text = _sLine;
            l_oField.caretPosition = l_oField.text.Length;
            int l_iActivations = ms_iActivations;
            l_oField.onSubmit.Invoke(l_oField.text);
            if (ms_iActivations == l_iActivations) l_oField.DeactivateInputField();
            return true;
        }
    }
}
