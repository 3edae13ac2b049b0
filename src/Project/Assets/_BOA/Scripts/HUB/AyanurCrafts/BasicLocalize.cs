/*
 * Shows a localized term in a TextMeshPro text and refreshes it on every localize event while
 * enabled, then raises m_oOnUpdateText. An empty term keeps the text's current content. Otherwise
 * Utils.getTranslation supplies the text for the term and category.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class BasicLocalize : MonoBehaviour
{
    public string m_sTerm = "";
    public string m_sCategory = null;
    public TMP_Text m_oText;
    public UnityEvent m_oOnUpdateText = new UnityEvent();

    /// <summary>
    /// The text component is cached from GetComponent. When none exists it stays null and setText
    /// does nothing.
    /// </summary>
    private TMP_Text Text => m_oText != null ? m_oText : (m_oText = GetComponent<TMP_Text>());

    private void OnEnable()
    {
        LocalizationManager.OnLocalizeEvent += localize;
        localize();
    }

    private void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= localize;
    }

    public void localize()
    {
        setText(getText());
        m_oOnUpdateText?.Invoke();
    }

    public string getText()
    {
        return string.IsNullOrEmpty(m_sTerm) ? (Text != null ? Text.text : "") : Utils.getTranslation(m_sTerm, m_sCategory);
    }

    public void setText(string _sText)
    {
        if (Text != null)
            Text.text = _sText;
    }
}
