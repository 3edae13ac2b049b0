/*
 * When played, instantiates the text popup template and fills it with the translation of the
 * ongoing tutorial's prefix plus m_sKeyword. It places the popup at the positioner's popup
 * position, applies the offset to the popup's inner offset transform, and shows the continue
 * button only if m_bShowContinue is set. clear destroys the popup.
 */
using System;
using UnityEngine;

public class TutorialShowText : TimedEvent
{
    public string m_sKeyword;
    public bool m_bShowContinue;
    public Tutorial.TutorialPositioner m_oPositioner;

    [NonSerialized]
    public TutorialPopupText m_oTutorialPopUp;


    public override void play()
    {
        base.play();

        createTutorialTarget();
    }

    private void createTutorialTarget()
    {
        m_oTutorialPopUp = Instantiate(
            TutorialManager.Instance.m_oTutorialPopUpTextTemplate,
            TutorialManager.Instance.m_oTutorialPopupsContainer);
        // Requires an ongoing tutorial on TutorialManager. For example, prefix "T1_" with keyword
        // "Move" looks up "T1_Move" in the "tutorial" table.
        string sTutorialDescriptionKey = TutorialManager.Instance.m_oOnGoingTutorial.m_sTutorialPrefix + m_sKeyword;
        string getTutorialDescription()
        {
            return sTutorialDescriptionKey.getTranslation("tutorial");
        }
        m_oTutorialPopUp.setDescription(getTutorialDescription());
        m_oTutorialPopUp.transform.position = m_oPositioner.getPopupPosition();
        // The offset moves the inner child, not the popup root as TutorialShowPosition does.
        m_oTutorialPopUp.m_oOffsetTransform.transform.localPosition = m_oPositioner.m_vPositionOffset;
        m_oTutorialPopUp.m_oContinueButton.SetActive(m_bShowContinue);
    }

    public void clear()
    {
        if (m_oTutorialPopUp != null)
        {
            Destroy(m_oTutorialPopUp.gameObject);
        }
    }
}
