/*
 * Drives the end-of-run unlock screen as a state. activate builds the unlock entries, saves them
 * as seen and counts the active children under the unlocks root. update then opens one entry every
 * m_fDelta seconds and shows the continue button after the last one. Pressing accept while entries
 * remain opens all the rest at once. Clicking continue switches to m_oNextState, and deactivate
 * hides every entry and the end-run screen.
 */
using UnityEngine;

public class EndRunUnlocks : Behavior
{
    public State m_oInitState;
    public State m_oNextState;

    [SerializeField]
    private float m_fDelta;

    /// <summary>
    /// Index of the next child entry to open.
    /// </summary>
    private int m_iIndex;
    /// <summary>
    /// Number of active children counted at activation; entries are opened by child index from 0 up
    /// to this count.
    /// </summary>
    private int m_iMaxIndex;
    /// <summary>
    /// Seconds accumulated since the last entry opened, compared against m_fDelta.
    /// </summary>
    private float m_fDuration;

    public override void activate()
    {
        //Create the unlocks
        SceneSingleton<ManagementUI>.Instance.createUnlocks();

        //Save "seen" unlocks
        SceneSingleton<GameCommon>.Instance.saveUnlockeds();

        SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueText.text = Utils.getTranslation("ui_continue");
        //If no unlocks the continue button is active from the start
        if(SceneSingleton<ManagementUI>.Instance.noUnlocksToOpen())
            SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueButton.gameObject.SetActive(true);
        else
            SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueButton.gameObject.SetActive(false);

        m_iIndex = 0;
        setMaxIndex();

        base.activate();
    }

    private void setMaxIndex()
    {
        m_iMaxIndex = 0;
        for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oEndRunUnlocksRoot.childCount; i++)
        {
            if (SceneSingleton<ManagementUI>.Instance.m_oEndRunUnlocksRoot.GetChild(i).gameObject.activeSelf)
                m_iMaxIndex++;
        }
    }


    public override void update()
    {
        base.update();

        // Skipping is only checked while unopened entries remain; after that, only the continue
        // click matters.
        if (m_iIndex < m_iMaxIndex)
        {
            if (checkSkip())
                return;

            updateOpenUnlocks();
        }
        else
        {
            updateGoToNextState();
        }

    }

    private void updateGoToNextState()
    {
        if (CursorManager.TargetClicked == SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueButton)
            m_oNextState.changeToMe();

    }

    private void updateOpenUnlocks()
    {
        //Open an unlock after m_fDelta time
        m_fDuration += Time.deltaTime;
        // Example: with m_fDelta at 0.5, an entry opens on the first frame after more than 0.5
        // seconds have built up, and the timer restarts at 0, discarding any overshoot.
        if (m_fDuration > m_fDelta)
        {
            SceneSingleton<ManagementUI>.Instance.m_oEndRunUnlocksRoot.GetChild(m_iIndex).GetComponent<EndRunUnlock>().open();
            m_fDuration = 0;
            m_iIndex++;
        }

        //Activate the continue button after the last unlock
        if (m_iIndex >= m_iMaxIndex)
            SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueButton.gameObject.SetActive(true);
    }


    private bool checkSkip()
    {
        if (GameUtils.acceptButton(true, true, true))
        {
            openRemaining();

            // Moving the index to the maximum makes the next update wait for the continue click
            // instead of opening more entries.
            m_iIndex = m_iMaxIndex;
            SceneSingleton<ManagementUI>.Instance.m_oEndRunContinueButton.gameObject.SetActive(true);
            return true;
        }

        return false;
    }

    private void openRemaining()
    {
        for (int i = m_iIndex; i < m_iMaxIndex; i++)
            SceneSingleton<ManagementUI>.Instance.m_oEndRunUnlocksRoot.GetChild(i).GetComponent<EndRunUnlock>().open();
    }

    public override void deactivate()
    {
        base.deactivate();

        // This hides every child under the root, including any that were already inactive.
        for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oEndRunUnlocksRoot.childCount; i++)
            SceneSingleton<ManagementUI>.Instance.m_oEndRunUnlocksRoot.GetChild(i).gameObject.SetActive(false);

        SceneSingleton<ManagementUI>.Instance.showEndRunScreen(false);
    }
}
