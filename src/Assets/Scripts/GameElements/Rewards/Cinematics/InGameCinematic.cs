/*
 * A SequencedState for one in-game cinematic that decides whether it may run and records in the
 * progression save that it ran. showCinematic is checked before the cinematic is chosen.
 * deactivate marks it as shown, after which flagIfShown adds its ID to the save's done list once.
 */
using UnityEngine;

public class InGameCinematic : SequencedState
{
    [SerializeReference]
    private Condition m_oCondition;

    [SerializeField]
    private Identifier m_oIdentifier;

    private bool m_bHasBeenShown;

    #region getter

    public Condition Condition
    {
        get { return m_oCondition; }
    }
    #endregion

    /// <summary>
    /// Returns false if the Identifier's ID is already in the save's done list, or if a Condition
    /// is set and not met. With neither an Identifier nor a Condition, it always returns true.
    /// </summary>
    public bool showCinematic()
    {
        //in the save to know if this cinematic was plyed
        if (!m_oIdentifier.isNull() && DataManager.SaveDataProgression.m_asCinematicsInGameDone.Contains(m_oIdentifier.ID)) return false;

        if (m_oCondition != null && !m_oCondition.isMet()) return false;

        return true;
    }

    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);
        // Cleared on each activation so flagIfShown records only a run that reached deactivate
        // afterwards.
        m_bHasBeenShown = false;
    }

    public override void deactivate()
    {
        base.deactivate();
        m_bHasBeenShown = true;
    }

    /// <summary>
    /// Does nothing unless deactivate has run since the last activate, or when no Identifier is
    /// set. It never adds the same ID twice.
    /// </summary>
    public void flagIfShown()
    {
        if (!m_bHasBeenShown) return;

        if (m_oIdentifier.isNull()) return;

        string sID = m_oIdentifier.ID;
        if (!DataManager.SaveDataProgression.m_asCinematicsInGameDone.Contains(sID))
        {
            DataManager.SaveDataProgression.m_asCinematicsInGameDone.Add(sID);
        }
    }
}
