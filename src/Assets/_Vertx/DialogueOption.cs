/*
 * Builds the shown text of one dialogue choice and checks whether its condition allows it. The
 * base text is either a raw debug string or a translation of a key built from the name of the last
 * scene in the loaded scene list. A suffix is then added: the text of the first DialogueEvent
 * found under this object, or else an extra translated key. The condition's own text can follow in
 * parentheses.
 */
using Gameplay.Loot;
using GeneralConsts.Translations;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
[System.Serializable]
public class DialogueOption : SequencedState
{
    /// <summary>
    /// When set, getText shows m_sText as written and skips the translation lookup.
    /// </summary>
    [SerializeField] public bool m_bDebug;
    [SerializeField] public string m_sDebugText;
    public string m_sKeyText;
    /// <summary>
    /// When set, the key is m_sCustomCategory + "/" + m_sKeyText and the scene name is ignored.
    /// </summary>
    [SerializeField] public bool m_bCustomKey;
    [SerializeField] public string m_sCustomCategory;
    [SerializeField, TextArea] private string m_sText;
    /// <summary>
    /// Translation key for a parenthesized suffix, used only when no DialogueEvent is found under
    /// this option.
    /// </summary>
    [SerializeField] private string m_sExtraTextKey;
    [Header("Condition"), SerializeReference] public Condition m_oCondition;
    [SerializeField] private bool m_bShowConditionText;

    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);
    }

    /// <summary>
    /// A missing condition counts as met; an existing one is evaluated with a null argument.
    /// </summary>
    public bool isConditionMet()
    {
        return m_oCondition == null || m_oCondition.isMet(null);
    }

    public string getText()
    {
        string sText;
        if (m_bDebug)
        {
            sText = m_sText;
        }
        else
        {
            sText = Utils.getTranslationWithParams(getkey());
        }

        // Only the first collected event contributes text, so child order decides which event
        // wins.
        List<DialogueEvent> aoDialogueEvents = new List<DialogueEvent>();
        getDialogueEvent(transform, ref aoDialogueEvents);
        // The event text and the extra-text suffix exclude each other: a found event takes
        // precedence.
        if (aoDialogueEvents.Count > 0)
        {
            DialogueEvent oEvent = aoDialogueEvents[0];
            sText += " " + oEvent.getText();
        } 
        else if(!Utils.isNullOrEmpty(m_sExtraTextKey))
        {
            sText += " (" + Utils.getTranslation(m_sExtraTextKey) + ")";
        }

        // The literal "null" and the empty string both mean there is no condition text to show.
        if (m_oCondition != null && m_bShowConditionText && m_oCondition.getConditionText() != "null" && m_oCondition.getConditionText() != "")
        {
            sText += " (" + m_oCondition.getConditionText() + ")";
        }

        return sText;
    }


    /// <summary>
    /// Post-order depth-first walk: children are searched before the transform itself. A child
    /// carrying its own DialogueOption is skipped with its whole subtree, so events of nested
    /// options are never collected here. A DialogueEvent on a descendant therefore comes before one
    /// on this object.
    /// </summary>
    private void getDialogueEvent(Transform _oTr, ref List<DialogueEvent> _aoDialogueEvents)
    {

        int iChildCount = _oTr.childCount;

        for (int i = 0; i < iChildCount; i++)
        {
            Transform oChild = _oTr.GetChild(i);
            if (!oChild.GetComponent<DialogueOption>())
            {
                getDialogueEvent(oChild, ref _aoDialogueEvents);
            }
        }

        DialogueEvent oDWe = _oTr.GetComponent<DialogueEvent>();
        if (oDWe != null)
        {
            _aoDialogueEvents.Add(oDWe);
        }
    }

    private void getCinematicEvent(Transform _oTr, ref List<CinematicEvent> aoCinematicEvents)
    {

        int iChildCount = _oTr.childCount;

        for (int i = 0; i < iChildCount; i++)
        {
            Transform oChild = _oTr.GetChild(i);
            if (!oChild.GetComponent<CinematicEvent>())
            {
                getCinematicEvent(oChild, ref aoCinematicEvents);
            }
        }

        CinematicEvent oCe = _oTr.GetComponent<CinematicEvent>();

        if (oCe != null && oCe.getShowInDialogueOption())
        {
            aoCinematicEvents.Add(oCe);
        }
    }


    /// <summary>
    /// Splits the scene name on underscores: the second part becomes the category, the parts from
    /// the third on are rejoined with underscores, and the key text is appended. For a scene
    /// A_Town_Inn_Hall and key text greet, the result is Town/Inn_Hall_greet.
    /// </summary>
    private string getkey()
    {
        if (m_bCustomKey)
        {
            return m_sCustomCategory + "/" + m_sKeyText;
        }

        string[] asScenePath = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name.Split("_");
        string sFullSceneName = "";
        for (int i = 2; i < asScenePath.Length; i++)
        {
            if (i != 2)
            {
                sFullSceneName += "_";
            }

            sFullSceneName += asScenePath[i];
        }

        // The loop runs no iterations for fewer than three parts, so a name with exactly one
        // underscore gives "Category/_key". A name with no underscore yields an empty key.
        if (asScenePath.Length < 2)
        {
            return "";
        }

        return asScenePath[1] + "/" + sFullSceneName + "_" + m_sKeyText;
    }
}
