/*
 * When played, spawns the screen cursor-target popup under the tutorial popups container; clear
 * destroys it.
 */
using System;
using UnityEngine;

public class TutorialShowScreenCursorTarget : TimedEvent
{
    [NonSerialized]
    public TutorialPopupCursorTarget m_oTutorialPopUp;


    public override void play()
    {
        base.play();

        createScreen();
    }

    private void createScreen()
    {
        m_oTutorialPopUp = Instantiate(
            TutorialManager.Instance.m_oTutorialScreenCursorTarget,
            TutorialManager.Instance.m_oTutorialPopupsContainer);
        // Local position is relative to the popups container, not world space, unlike
        // TutorialShowPosition.
        m_oTutorialPopUp.transform.localPosition = new Vector3(200, 20, 0);
    }

    public void clear()
    {
        if (m_oTutorialPopUp != null)
        {
            Destroy(m_oTutorialPopUp.gameObject);
        }
    }
}
