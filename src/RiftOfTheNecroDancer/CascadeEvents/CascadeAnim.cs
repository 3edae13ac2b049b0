/*
 * Plays a queue of GameObject events in timed batches grouped by level. initCascadeAnimation
 * resets state, lets a subclass prepare through init and fill the queue through
 * getAnimatedObjects, fires the start listeners and plays the first batch at once. Each later
 * update call counts the wait down and then plays the next batch. Once the wait has run out and
 * the queue is empty, the animation is marked finished and the end listeners fire.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class CascadeAnim
{
    private UnityEvent m_oOnEndAnimEvent  = new UnityEvent();
    private UnityEvent m_oOnStartAnimEvent = new UnityEvent();

    private List<AnimatedObject> m_aoAnimatedObjects = new List<AnimatedObject>();
    private float m_fCurrentWaitingTime;
    /// <summary>
    /// Pause between batches, in the seconds that Time.deltaTime reports, about one sixth of a
    /// second.
    /// </summary>
    private float m_fWaitingTime = 0.16666667f;
    private bool m_bIsRunning = true;
    private float elapsedtime = 0;

    public CascadeAnim(UnityAction _oOnStartAnimAction, UnityAction _oOnEndAnimAction)
    {
        m_oOnStartAnimEvent.AddListener(_oOnStartAnimAction);
        m_oOnEndAnimEvent.AddListener(_oOnEndAnimAction);
    }

    public void update()
    {
        // While a wait is pending only the timers advance, so the end check below runs only after
        // the pause that follows the last batch.
        if (m_fCurrentWaitingTime > 0)
        {
            m_fCurrentWaitingTime -= Time.deltaTime;
            elapsedtime += Time.deltaTime;
            return;
        }
        if (m_aoAnimatedObjects.Count == 0)
        {
            if (m_fCurrentWaitingTime <= 0)
            {
                m_bIsRunning = false;
                m_oOnEndAnimEvent.Invoke();
            }
            return;
        }
        setNextAnimation();
    }

    private void setNextAnimation()
    {
        // Plays every entry at the front that shares the first entry's level, so batching depends
        // on the list being sorted by level. For example, levels [0,0,1,2] play as {0,0}, then
        // {1}, then {2}, one wait apart. The method reads index 0, so the list must hold at least
        // one entry.
        var firstToCompareAt = m_aoAnimatedObjects[0].Level;

        while (m_aoAnimatedObjects.Count > 0)
        {
            if (m_aoAnimatedObjects[0].Level != firstToCompareAt)
            {
                break;
            }
            HOCUtils.playHOCEvents(m_aoAnimatedObjects[0].Event);
            m_aoAnimatedObjects.RemoveAt(0);
        }
        m_fCurrentWaitingTime = m_fWaitingTime;
    }

    public void initCascadeAnimation(RiftAnalytics.Argument _oArg)
    {
        m_bIsRunning = true;
        elapsedtime = 0;
        m_aoAnimatedObjects.Clear();
        // init runs before getAnimatedObjects so a subclass can prepare state that the collection
        // step reads.
        init(_oArg);
        getAnimatedObjects(_oArg, -1);

        m_oOnStartAnimEvent.Invoke();
        setNextAnimation();
    }

    protected abstract void getAnimatedObjects(RiftAnalytics.Argument _oArg, int _iLevel = -1);

    protected void addAnimatedObject(AnimatedObject _oObject)
    {
        m_aoAnimatedObjects.Add(_oObject);
    }

    protected void sort()
    {
        // List.Sort is not stable, so entries with equal levels may swap places; only level order
        // matters for batching.
        m_aoAnimatedObjects.Sort((a, b) => { return a.Level.CompareTo(b.Level); });
    }
    protected void invertSort()
    {
        m_aoAnimatedObjects.Sort((a, b) => { return b.Level.CompareTo(a.Level); });
    }

    public bool isFinished()
    {
        return !m_bIsRunning;
    }

    public struct AnimatedObject
    {
        private GameObject m_oEventGO;
        private int        m_iLevel;

        public AnimatedObject(GameObject _oEventGO, int _iLevel)
        {
            m_oEventGO = _oEventGO;
            m_iLevel   = _iLevel;
        }

        public GameObject Event
        {
            get { return m_oEventGO; }
        }

        public int Level
        {
            get { return m_iLevel; }
        }
    }

    protected virtual void init(RiftAnalytics.Argument _oArg)
    {

    }
}
