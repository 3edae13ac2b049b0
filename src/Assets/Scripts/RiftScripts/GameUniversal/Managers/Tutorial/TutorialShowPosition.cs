/*
 * When played, spawns the position cursor-target popup under the tutorial popups container, at the
 * positioner's popup position plus its offset. clear destroys it. TutorialUpdateCursorTarget reads
 * the spawned popup's target for Position and SkillCustomPath events.
 */
using System;
using UnityEngine;

public class TutorialShowPosition : TimedEvent
{
    [NonSerialized]
    public TutorialPopupCursorTarget m_oTutorialPopUp;
    public Tutorial.TutorialPositioner m_oPositioner;


    public override void play()
    {
        base.play();

        createPosition();
    }

    private void createPosition()
    {
        m_oTutorialPopUp = Instantiate(
            TutorialManager.Instance.m_oTutorialPositionCursorTarget,
            TutorialManager.Instance.m_oTutorialPopupsContainer);
        m_oTutorialPopUp.transform.position = m_oPositioner.getPopupPosition() + m_oPositioner.m_vPositionOffset;
    }

    public void clear()
    {
        if (m_oTutorialPopUp != null)
        {
            Destroy(m_oTutorialPopUp.gameObject);
        }
    }
}
