/*
 * A Cinematic that plays its CinematicFragment children in hierarchy order, each for its own
 * Duration. play resets the index and shows the first fragment, and Update advances whenever the
 * Timer finishes. After the last fragment it calls CinematicManager.endCinematic and then
 * onEndCinematic. forceEnd stops playback early and fires only endCinematic.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleCinematic : Cinematic
{
    private bool m_bIsPlaying;
    private int m_iCurrentFragmentIndex;
    private CinematicFragment[] m_aoCinematicFragment;
    private Timer m_oTimer;

    private void Awake()
    {
        m_aoCinematicFragment = GetComponentsInChildren<CinematicFragment>(true);
        m_oTimer = new Timer(0);
    }
    
    public void play()
    {
        // Starting at -1 makes the first nextFragment move to fragment 0 without hiding anything.
        m_iCurrentFragmentIndex = -1;
        m_bIsPlaying = true;
        gameObject.SetActive(true);
        nextFragment();
    }

    private void Update()
    {
        if (!m_bIsPlaying)
        {
            return;
        }
        if (m_oTimer.isFinished())
        {
            nextFragment();
        }
    }

    public void nextFragment()
    {
        // Example with 3 fragments: advancing from index 0 or 1 hides that fragment. Advancing
        // from index 2 skips this check and reaches the end branch, which hides the last fragment
        // through disappear.
        if(m_iCurrentFragmentIndex < m_aoCinematicFragment.Length - 1 && m_iCurrentFragmentIndex >= 0)
        {
            m_aoCinematicFragment[m_iCurrentFragmentIndex].hide();
        }

        m_iCurrentFragmentIndex++;

        if (m_iCurrentFragmentIndex < m_aoCinematicFragment.Length)
        {
            CinematicFragment oFragment = m_aoCinematicFragment[m_iCurrentFragmentIndex];
            oFragment.appear();
            // A new Timer is created for each fragment, using that fragment's Duration.
            m_oTimer = new Timer(oFragment.Duration);
            m_oTimer.start(0f);
            m_aoCinematicFragment[m_iCurrentFragmentIndex].show();
        }
        else
        {
            // Stops Update from advancing. endCinematic plays the end events before onEndCinematic
            // changes the state.
            m_bIsPlaying = false;
            m_aoCinematicFragment[^1].disappear();
            CinematicManager.Instance.endCinematic();
            CinematicManager.Instance.onEndCinematic();
        }

    }

    private bool hasPressedNextFragmentButton()
    {
        return CursorManager.TargetClicked == m_aoCinematicFragment[m_iCurrentFragmentIndex].CursorTarget;
    }

    public override SingleCinematic get()
    { 
        return this; 
    }

    /// <summary>
    /// Unlike a normal end, onEndCinematic is not called, so no state change or re-showing of
    /// objects comes from here.
    /// </summary>
    public override void forceEnd()
    {
        base.forceEnd();
        // After a normal end the index equals the fragment count, so nothing is hidden again.
        if(m_iCurrentFragmentIndex < m_aoCinematicFragment.Length)
        {
            m_aoCinematicFragment[m_iCurrentFragmentIndex].disappear();
        }
        m_iCurrentFragmentIndex = 99;
        CinematicManager.Instance.endCinematic();
        m_bIsPlaying = false;
    }

    private void assembleCinematic(Sprite[] _aoSprites, Transform _oParent, GameObject _oPrefab)
    {
        for(int i = 0; i < _aoSprites.Length; i++)
        {
            GameObject oObject = Instantiate(_oPrefab, _oParent);
            oObject.GetComponent<Image>().sprite = _aoSprites[i];
        }
    }
}
