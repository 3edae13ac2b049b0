/*
 * A SequencedState that runs child InGameCinematic states one after another and then changes to a
 * configured State. Whenever no child state is active, activateNextCinematic picks the next
 * unplayed cinematic whose showCinematic passes. It makes that cinematic the default active state,
 * links the qualifying ones, and turns off children that should not show. When none remain, it
 * changes to m_oTransitionTo. m_aoPlayedCinematics remembers which ones were started until
 * resetSelf clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayInGameCinematicState : SequencedState
{
    #region Enums

    /// <summary>
    /// FirstAvailable runs at most one cinematic per reset, because a pick needs the played list to
    /// be empty. AllAvailable runs every qualifying cinematic in turn.
    /// </summary>
    private enum eStateSelection
    {
        FirstAvailable,
        AllAvailable
    }
    #endregion

    #region Serialized Variables

    [SerializeField]
    private eStateSelection m_eStateSelection = eStateSelection.AllAvailable;

    #endregion

    private InGameCinematic[] m_aoInGameCinematics;

    private List<InGameCinematic> m_aoPlayedCinematics = new List<InGameCinematic>();

    [SerializeField]
    private State m_oTransitionTo;
    #region getter

    public InGameCinematic[] InGameCinematics
    {
        get { return m_aoInGameCinematics; }
    }
    #endregion

    public override void Awake()
    {
        base.Awake();

        // Includes inactive children, since activateNextCinematic turns off cinematics that should
        // not show. Hierarchy order sets the play order.
        m_aoInGameCinematics = GetComponentsInChildren<InGameCinematic>(true);
    }

    /// <summary>
    /// If nothing can play, it changes straight to the transition state and the base activation is
    /// skipped.
    /// </summary>
    public override void activate(bool _bActivateChildren = true)
    {
        if (!activateNextCinematic())
        {
            m_oTransitionTo.changeToMe();
            return;
        }
        base.activate(_bActivateChildren);
    }

    /// <summary>
    /// Child states are updated only while one is active. If none is active after that update, the
    /// next cinematic starts or the state moves on.
    /// </summary>
    public override void update()
    {
        if (anyStateRunning()) base.update();
        if (anyStateRunning()) return;
        if(activateNextCinematic())
        {
            // New state has been activate thus update called through activate
            base.activate();
        }
        else
        {
            m_oTransitionTo.changeToMe();
        }
    }

    /// <summary>
    /// Looks at the base state list m_aoStates and counts a state as running while it is active and
    /// enabled.
    /// </summary>
    private bool anyStateRunning()
    {
        foreach(State oState in m_aoStates)
        {
            if (oState.isActiveAndEnabled) return true;
        }
        return false;
    }

    private bool activateNextCinematic()
    {
        if (m_aoInGameCinematics.Length == 0) return false;

        int iStateActive = -1;

        HOCUtils.unlinkStates(this, m_aoInGameCinematics[0]);
        m_abActiveStatesInUpdate.Clear();
        for(int i = 0; i < m_aoInGameCinematics.Length; i++)
        {
            InGameCinematic oInGameCinematic = m_aoInGameCinematics[i];
            if (m_aoPlayedCinematics.Contains(oInGameCinematic)) continue;

            bool bShouldBePlayed = oInGameCinematic.showCinematic();
            // Every unplayed qualifying cinematic is reset and linked, but only the first one
            // found becomes the default active state and is marked played. Example with A, B and C
            // all qualifying under AllAvailable: A plays now, then B, then C, then the transition.
            if (bShouldBePlayed
                && (m_eStateSelection == eStateSelection.AllAvailable || m_aoPlayedCinematics.Count == 0))
            {
                if(iStateActive == -1)
                {
                    iStateActive = i;
                    m_aoDefaultActive.Clear();
                    m_aoDefaultActive.Add(oInGameCinematic);
                    m_aoPlayedCinematics.Add(oInGameCinematic);
                }
                oInGameCinematic.resetChildren();
                HOCUtils.linkStates(this, oInGameCinematic);
            }

            // Each unplayed cinematic's GameObject follows showCinematic, even when it is not
            // picked.
            oInGameCinematic.gameObject.SetActive(bShouldBePlayed);
        }
        // True only when a cinematic became the default active state during this call.
        return iStateActive != -1;
    }

    /// <summary>
    /// Clearing the list lets a later activation pick these cinematics again; those already flagged
    /// in the save are still refused by showCinematic.
    /// </summary>
    public override void resetSelf()
    {
        base.resetSelf();
        m_aoPlayedCinematics.Clear();
    }
}
