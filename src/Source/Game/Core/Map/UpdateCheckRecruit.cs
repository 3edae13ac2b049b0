/*
 * Shows a found-adventurer screen as one step of a sequence and waits for the player to recruit or
 * skip before moving on. checkRecruitFound must run before activate; otherwise the flag stays
 * false and the step passes straight through.
 */
using UnityEngine;

public class UpdateCheckRecruit : SequentialBehavior
{
    private Item m_oRecruitItem;
    private bool m_bRecruitFound; 

    public override void activate()
    {
        base.activate();

        if (!m_bRecruitFound)
        {
            toNextState();
            return;
        }

        SceneSingleton<ManagementUI>.Instance.enableButtons(false);
        m_oRecruitItem = SceneSingleton<RecruitManager>.Instance.getRecruit();
        SceneSingleton<ManagementUI>.Instance.showAdventurerFoundScreen(true, m_oRecruitItem);
    }

    public override void update()
    {
        base.update();

        if (SceneSingleton<ManagementUI>.Instance.isAdventurerRecruitPressed())
        {
            // Recruiting spends one rune-of-replacement use and adds the recruit to the run once.
            DataManager.SaveDataRun.m_iRuneOfReplacementUses--;

            GameCommon.CurrentRun.addItem(m_oRecruitItem, 1);
            string sAdventurerID = (m_oRecruitItem as Adventurer).ID;
            toNextState();
        }
        else
        {
            if (SceneSingleton<ManagementUI>.Instance.isAdventurerSkipPressed())
            {
                toNextState();
            }
        }
    }

    public override void deactivate()
    {
        base.deactivate();
        
        // Undoes activate: the buttons are enabled again and the screen is hidden with no item.
        SceneSingleton<ManagementUI>.Instance.enableButtons();
        SceneSingleton<ManagementUI>.Instance.showAdventurerFoundScreen(false, null);
    }

    public bool checkRecruitFound()
    {
        m_bRecruitFound = SceneSingleton<RecruitManager>.Instance.checkRecruiting();
        return m_bRecruitFound;
    }

}
