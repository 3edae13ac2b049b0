/*
 * Coordinates cinematics for the scene. At Awake it collects Cinematic components found under the
 * children of a configured parent. On play it chooses, among those whose condition passes, one
 * with the highest Priority, picking randomly among ties. While it runs, a configured set of
 * objects is hidden and the State to enter afterwards is held. The playing SingleCinematic calls
 * endCinematic and then onEndCinematic, which fire the end events, change to the stored state and
 * may re-show the hidden objects. It also counts plays per cinematic type in the progression save
 * data.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinematicManager : SceneSingleton<CinematicManager>
{
    #region Serialized Variables

    /// <summary>
    /// Each direct child of this transform is a container whose own children are scanned for
    /// cinematics.
    /// </summary>
    [SerializeField]
    private Transform m_oParent;

    /// <summary>
    /// Turned off when a cinematic starts and back on at its end only if that cinematic's
    /// ShowObjectsOnEnd is set.
    /// </summary>
    [SerializeField]
    private GameObject[] m_aoDisableOnCinematic;

    [SerializeField]
    private GameObject m_oOnEndCinematicEvent;
    #endregion

    #region Private Variables

    private List<Cinematic> m_aoCinematics = new List<Cinematic>();

    /// <summary>
    /// State entered when the current cinematic ends; onEndCinematic reads it, so it must be set
    /// before play starts the cinematic.
    /// </summary>
    private State m_oNextState;
    private Cinematic m_oCinematic;
    #endregion

    #region Event Functions

    protected override void Awake()
    {
        base.Awake();
        getAllCinematics();
    }
    #endregion

    #region Functions

    private void getAllCinematics()
    {
        int iParentCount = m_oParent.childCount;
        for (int i = 0; i < iParentCount; i++)
        {
            Transform oChild = m_oParent.GetChild(i);
            getAllCinematics(oChild);
        }
    }

    /// <summary>
    /// Only the direct children of _oParent are checked. A child with no Cinematic whose name
    /// contains "spare events" in any letter case is searched recursively, so such containers can
    /// nest. A "spare events" child that itself has a Cinematic is added but not descended into.
    /// </summary>
    private void getAllCinematics(Transform _oParent)
    {
        int iParentCount = _oParent.transform.childCount;
        for (int i = 0; i < iParentCount; i++)
        {
            Transform oChild = _oParent.GetChild(i);
            Cinematic oCinematic = oChild.GetComponent<Cinematic>();
            if (oCinematic == null && oChild.name.ToLower().Contains("spare events"))
            {
                getAllCinematics(oChild);
            }
            if (oCinematic != null)
            {
                m_aoCinematics.Add(oCinematic);
            }
        }
    }

    /// <summary>
    /// Chooses a cinematic for the condition and either starts it or, when none qualifies, enters
    /// the next state at once.
    /// </summary>
    public void play(State _oNextState, Condition _oCondition)
    {
        SingleCinematic oCinematicPlayed = getCinematicToShow(_oCondition);
        m_oCinematic = oCinematicPlayed;
        // No cinematic qualified, so the hidden objects and play counters are left untouched and
        // m_oNextState is not updated.
        if (oCinematicPlayed.isNull())
        {
            _oNextState.changeToMe();
            return;
        }
        else
        {
            setDisabledObjectInCinematicTo(false);
            // Stored before oCinematicPlayed.play() because the cinematic calls back
            // onEndCinematic when its last fragment ends, and that reads this field.
            m_oNextState = _oNextState;
            oCinematicPlayed.play();
            addCinematicTypeTimesPlayed(oCinematicPlayed.Type);
        }
    }

    public void onEnter()
    {
        
    }

    /// <summary>
    /// Plays the HOC events under m_oOnEndCinematicEvent. SingleCinematic calls it both at a normal
    /// end and from forceEnd.
    /// </summary>
    public void endCinematic()
    {
        HOCUtils.playHOCEvents(m_oOnEndCinematicEvent);

    }

    public void onEndCinematic()
    {
        // Does nothing if no next state has been set. m_oCinematic must be non-null for the
        // ShowObjectsOnEnd check below.
        m_oNextState?.changeToMe();
        if (m_oCinematic.ShowObjectsOnEnd)
        {
            setDisabledObjectInCinematicTo(true);
        }
    }

    private void setDisabledObjectInCinematicTo(bool _bValue) 
    {
        int iLength = m_aoDisableOnCinematic.Length;
        for (int i = 0; i < iLength; i++)
        {
            m_aoDisableOnCinematic[i].SetActive(_bValue);
        }
    }

    /// <summary>
    /// Keeps the collection order of m_aoCinematics and includes only those whose canBeShown passes
    /// for the condition.
    /// </summary>
    private Cinematic[] getAvailableCinematics(Condition _oCondition)
    {
        List<Cinematic> aoCinematicsPossible = new List<Cinematic>();
        foreach (Cinematic oCinematics in m_aoCinematics)
        {
            bool bCanBeShown = oCinematics.canBeShown(_oCondition);
            if (bCanBeShown)
            {
                aoCinematicsPossible.Add(oCinematics);
            }
        }

        return aoCinematicsPossible.ToArray();
    }

    private SingleCinematic getCinematicToShow(Condition _oCondition)
    {
        Cinematic[] aoPossibleCinematics = getAvailableCinematics(_oCondition);
        // Starting at int.MinValue lets any priority win. If no cinematic is available, the value
        // stays there, the best list remains empty, and null is returned.
        int iHighestPrioritySoFar = int.MinValue;
        foreach (Cinematic oCinematic in aoPossibleCinematics)
        {
            if (oCinematic.Priority > iHighestPrioritySoFar)
            {
                iHighestPrioritySoFar = oCinematic.Priority;
            }
        }

        // list with only best priority
        List<Cinematic> aoBestCinematic = new List<Cinematic>();

        // Example: available priorities 2, 5 and 5 give a highest of 5, so the two cinematics with
        // priority 5 go into the list and one of them is picked at random.
        foreach (Cinematic oCinematic in aoPossibleCinematics)
        {
            if (oCinematic.Priority == iHighestPrioritySoFar)
            {
                aoBestCinematic.Add(oCinematic);
            }
        }

        if (aoBestCinematic.Count == 0)
        {
            return null;
        }

        // get() turns the chosen Cinematic into the SingleCinematic to play; a SingleCinematic
        // returns itself.
        return RandomUtils.getRandomElement(aoBestCinematic, null, "[CinematicManager] Select cinematic").get();
    }

    /// <summary>
    /// Increments the saved count for the type, inserting 1 on its first play.
    /// </summary>
    public void addCinematicTypeTimesPlayed(eCinematic _eCinematic)
    {
        if (DataManager.SaveDataProgression.m_dCinematicTypePlayed.ContainsKey(_eCinematic))
        {
            DataManager.SaveDataProgression.m_dCinematicTypePlayed[_eCinematic]++;
            return;
        }
        DataManager.SaveDataProgression.m_dCinematicTypePlayed.Add(_eCinematic, 1);
    }

    /// <summary>
    /// Types that have never been played return 0.
    /// </summary>
    public int getCinematicTypeTimesPlayed(eCinematic _eCinematic)
    {
        if (DataManager.SaveDataProgression.m_dCinematicTypePlayed.ContainsKey(_eCinematic))
        {
            return DataManager.SaveDataProgression.m_dCinematicTypePlayed[_eCinematic];
        }
        return 0;
    }

    /// <summary>
    /// Replaces the state that onEndCinematic will change to.
    /// </summary>
    public void setNextState(State _oState)
    {
        m_oNextState = _oState;
    }

    public Cinematic getCurrentCinematic()
    {
        return m_oCinematic;
    }
    #endregion

}
