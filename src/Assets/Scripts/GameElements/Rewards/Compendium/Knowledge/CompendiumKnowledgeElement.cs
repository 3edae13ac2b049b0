/*
 * Displays one knowledge entry. It plays the unlock or start HOC events depending on completion,
 * then fills the condition text, reward text and icon. When completion data is present, it also
 * sets a progress bar and a current/total label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompendiumKnowledgeElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_oConditionText;

    [SerializeField]
    private TextMeshProUGUI m_oRewardText;

    [SerializeField]
    private Image m_oIconImage;

    [SerializeField]
    private Image m_oProgressFill;

    [SerializeField]
    private TextMeshProUGUI m_oProgressText;

    [SerializeField]
    private GameObject m_oOnStartEvent;

    [SerializeField]
    private GameObject m_oOnUnlockEvent;

    public void setup(CompendiumKnowledgeElementSetupData _oKnowledgeData)
    {
        if(_oKnowledgeData.m_bIsCompleted)
        {
            HOCUtils.playHOCEvents(m_oOnUnlockEvent);
        }
        else
        {
            HOCUtils.playHOCEvents(m_oOnStartEvent);
        }
        m_oConditionText.text = _oKnowledgeData.m_sConditionText;
        m_oRewardText.text = _oKnowledgeData.m_sRewardText;
        m_oIconImage.sprite = _oKnowledgeData.m_oIconImage;

        // m_oCompletion is an optional pair of total and current values; without it the bar and
        // label are cleared.
        if (_oKnowledgeData.m_oCompletion != null)
        {
            (float fTotalCompletion, float fCurrentCompletion) = (_oKnowledgeData.m_oCompletion).Value;
            // Example: a total of 4 and a current value of 3 give a fill of 0.75 and the label
            // "3/4".
            m_oProgressFill.fillAmount = fCurrentCompletion / fTotalCompletion;
            m_oProgressText.text = $"{fCurrentCompletion}/{fTotalCompletion}";
        }
        else 
        {
            m_oProgressFill.fillAmount = 0;
            m_oProgressText.text = "";
        }
    }
}
